/*
 * Equality comparer for AP detail lines that treats two lines as equal when their flow_id values
 * match, ignoring every other field.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class APDetailsDTOComparer : IEqualityComparer<APDetailDTO>
    {
        public bool Equals(APDetailDTO x, APDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(APDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
