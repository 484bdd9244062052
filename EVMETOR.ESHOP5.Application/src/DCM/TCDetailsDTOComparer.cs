/*
 * Lets hash-based collections and LINQ set operations treat two TCDetailDTO items as equal when
 * their flow_id values match.
 */
using EVMETOR.ESHOP5.Application.DCM;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TCDetailsDTOComparer : IEqualityComparer<TCDetailDTO>
    {

        public bool Equals(TCDetailDTO x, TCDetailDTO y)
        {
            // Only flow_id is compared, so items with other differing fields still count as equal.
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(TCDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
