/*
 * Compares CFDetailDTO rows by flow_id alone. The hash code is computed from the row's ToString
 * result.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CFDetailsDTOComparer : IEqualityComparer<CFDetailDTO>
    {
        public bool Equals(CFDetailDTO x, CFDetailDTO y)
        {
            return (x.flow_id == y.flow_id);
        }

        public int GetHashCode(CFDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
