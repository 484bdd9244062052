/*
 * Treats two detail DTOs as equal when their flow_id values match, whatever their other fields
 * hold.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class PLDetailsDTOComparer : IEqualityComparer<PLDetailDTO>
    {
        public bool Equals(PLDetailDTO x, PLDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }
        public int GetHashCode(PLDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
