/*
 * Compares TADetailDTO objects for equality by their flow_id alone, ignoring their other members.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TADetailsDTOComparer : IEqualityComparer<TADetailDTO>
    {
        public bool Equals(TADetailDTO x, TADetailDTO y)
        {
            // Neither argument may be null, because reading flow_id would throw.
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(TADetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
