/*
 * A recursive tree node holding an id, display text and a list of child nodes of the same type.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Bas
{
   public class RmCounterInfoTree
    {
       public string id { get; set; }
       public string text { get; set; }
       public List<RmCounterInfoTree> children { get; set; }
    }
}
