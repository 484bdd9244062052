/*
 * Equality comparer for CSDetailDTO rows that counts two rows as equal when their flow_id values
 * match; hashing goes through ToString.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class CSDetailsDTOComparer : IEqualityComparer<CSDetailDTO>
    {
        public bool Equals(CSDetailDTO x, CSDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(CSDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
