/*
 * Header data of an AO cash sheet as exchanged with the client. It holds payment way, branch, the
 * order and confirming operators with their names, an in/out flag, and approval fields. work_date
 * and pay_date go through a custom JSON date converter.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rtm{
    public class AOMasterDTO : BaseSheetMasterDTO
    {
        public string pay_way { get; set; }
        public string pay_name { get; set; }
        public string branch_no { get; set; }
        public string order_man { get; set; }
        public string branch_name { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        public string order_manName { get; set; }
        public int? inout_flag { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        /// <summary>
        /// Set to true by AOAppService after a successful approval.
        /// </summary>
        public bool isApproved { get; set; }
        //审批标志（0：新建；1：提交审批；2：审批不通过；3：提交复核；4：已复核；5：复核不通过；6：发货）
        public string approve_flag { get; set; }
        //审批状态（0-未提交、1-审批中、2-审批不通过、3-复核中、4-复核成功、5-复核失败）
        public string audit_status { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
            
    }
}
