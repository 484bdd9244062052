/*
 * Header DTO for IO sheets, built on BaseBusinessMasterDTO. It adds a stop flag, a supplier, a
 * source and destination branch, and an order taker. It also has two approval stages, other and
 * area, and each stage carries a flag, an approver id, the approver's display name and a date.
 * Unlike IOOrderDTO, none of its dates or amounts has a JsonConverter attribute, so they serialize
 * with the serializer's defaults.
 */
using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class IOMasterDTO : BaseBusinessMasterDTO
    {
        public Nullable<bool> isStop { get; set; }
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
        public Nullable<DateTime> other_appr_date { get; set; }
        public string area_appr_flag { get; set; }
        public string area_appr_man { get; set; }
        public string area_appr_manName { get; set; }
        public Nullable<DateTime> area_appr_date { get; set; }
        public string voucher_no { get; set; }
        /// <summary>
        /// 审核状态 audited1审核1 audited2审核2不通过 1, 待审核, 2, 审核1通过, 3, 审核1不通过, 4, 审核2通过,5, 审核2不通过, 9 待处理(500) 10 已发送(200) 11 发送失败(400) 12 取消发送(200) 
        /// </summary>
        public string audit_status { get; set; }
    }
}
