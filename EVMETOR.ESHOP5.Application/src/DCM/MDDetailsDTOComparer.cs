/*
 * Treats two MDDetailDTO values as equal when their flow_id values match, while the hash code is
 * taken from the string the object's ToString returns.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class MDDetailsDTOComparer: IEqualityComparer<MDDetailDTO>
    {
        public bool Equals(MDDetailDTO x, MDDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }
        public int GetHashCode(MDDetailDTO obj)
        {
            string prod_code = obj.ToString();
            return prod_code.GetHashCode();
        }
    }
    
}
