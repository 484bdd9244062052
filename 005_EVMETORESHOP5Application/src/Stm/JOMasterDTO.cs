using EVMETOR.ESHOP5.Application.Core;
using System;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Header of a write-off sheet. The other_appr_* and area_appr_* groups each hold one approval
    /// stage: a flag, the approver, the approver's display name and a date.
    /// </summary>
    public class JOMasterDTO : BaseBusinessMasterDTO
    {
        public bool? isStop { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public string branch_name { get; set; }
        public string order_man { get; set; }
        public string order_manName { get; set; }
        public string other_appr_flag { get; set; }
        public string other_appr_man { get; set; }
        public string other_appr_manName { get; set; }
        public DateTime? other_appr_date { get; set; }
        public string area_appr_flag { get; set; }
        public string area_appr_man { get; set; }
        public string area_appr_manName { get; set; }
        public DateTime? area_appr_date { get; set; }
        public string voucher_no { get; set; }
        public string db_no { get; set; }
        public string reason_no { get; set; }
        public string reason_name { get; set; }

        /// <summary>
        /// 右键GROUP:Online-报损对账审核用
        /// </summary>
        public string audit_status { get; set; }
    }
}
