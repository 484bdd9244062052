/*
 * Equality comparer for DI detail lines that treats two lines as equal when their flow_id values
 * match, ignoring every other field.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class DIDetailsDTOComparer : IEqualityComparer<DIDetailDTO>
    {
        public bool Equals(DIDetailDTO x, DIDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(DIDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
