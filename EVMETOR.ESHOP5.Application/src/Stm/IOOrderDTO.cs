/*
 * Flat row describing one IO sheet in a list. It carries both branch numbers and names, the
 * supplier name, the operator, the confirmer's name and the audit status. The approved flag is a
 * plain bool, so a sheet is always either approved or not approved.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class IOOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public string sup_name { get; set; }
        /// <summary>
        /// Only sheet_amt and oper_date go through the custom converters when serialized with
        /// Newtonsoft.Json. Every other property uses the default rules.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public Nullable<decimal> sheet_amt { get; set; }
        public string oper_name { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public Nullable<DateTime> oper_date { get; set; }
        public string order_status { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }

        /// <summary>
        /// 审核状态 audited1审核1 audited2审核2不通过 1, 待审核, 2, 审核1通过, 3, 审核1不通过, 4, 审核2通过,5, 审核2不通过, 9 待处理(500) 10 已发送(200) 11 发送失败(400) 12 取消发送(200) 
        /// </summary>
        public string audit_status { get; set; }
    }
}
