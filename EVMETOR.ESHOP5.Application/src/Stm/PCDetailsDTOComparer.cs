/*
 * Two PCDetailDTO rows count as equal when their flow_id values match. The hash code comes from
 * the string form of the object.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using System.Collections.Generic;

    public class PCDetailsDTOComparer : IEqualityComparer<PCDetailDTO>
    {
        public bool Equals(PCDetailDTO x, PCDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(PCDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
