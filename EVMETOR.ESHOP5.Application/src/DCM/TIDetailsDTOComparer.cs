/*
 * Treats two TIDetailDTO objects as equal when their flow_id values match, for use by hash-based
 * collections and LINQ operations.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TIDetailsDTOComparer : IEqualityComparer<TIDetailDTO>
    {
        public bool Equals(TIDetailDTO x, TIDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(TIDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
