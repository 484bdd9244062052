using EVMETOR.ESHOP5.Application.Core;
using System;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Header of a write-off sheet. The other_appr_* and area_appr_* groups each hold one approval
    /// stage: a flag, the approver, the approver's display name and a date.
    /// </summary>
    public partial class JOMasterDTO : BaseBusinessMasterDTO
    {

        /// <summary>
        /// 右键GROUP:Online-报损对账审核用
        /// </summary>
        public string audit_status { get; set; }
    }
}
