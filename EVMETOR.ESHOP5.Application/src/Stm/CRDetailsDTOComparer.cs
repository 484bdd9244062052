/*
 * Decides whether two stock-count detail rows are equal by their flow_id alone, while the hash
 * comes from each object's ToString text.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 比较两个盘点明细对象---用来剔除重复
    /// </summary>
    public class CRDetailsDTOComparer : IEqualityComparer<CRDetailDTO>
    {
        public bool Equals(CRDetailDTO x, CRDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(CRDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
