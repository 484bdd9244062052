/*
 * Compares OODetailDTO rows by flow_id alone. The hash code is computed from the row's ToString
 * result.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class OODetailsDTOComparer : IEqualityComparer<OODetailDTO>
    {
        public bool Equals(OODetailDTO x, OODetailDTO y)
        {
            return (x.flow_id == y.flow_id);
        }

        public int GetHashCode(OODetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
