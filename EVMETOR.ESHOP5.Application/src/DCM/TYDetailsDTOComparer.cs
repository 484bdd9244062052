/*
 * Lets LINQ and hash-based collections compare TY detail rows by their flow identifier.
 */
using EVMETOR.ESHOP5.Application.DCM;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TYDetailsDTOComparer : IEqualityComparer<TYDetailDTO>
    {
        public bool Equals(TYDetailDTO x, TYDetailDTO y)
        {
            // Equality rests on flow_id alone, so rows differing in any other field still count as
            // equal.
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(TYDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
