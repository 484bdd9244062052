/*
 * Flat row describing one OO sheet in a list. Compared with IOOrderDTO, it adds oper_id, the
 * reason code and name, and db_no, but it has no d_branch_no. approved is a plain bool, while
 * sheet_amt is nullable.
 */
using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class OOOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_name { get; set; }
        public string sup_name { get; set; }

        /// <summary>
        /// The amount is written through EvmetorDecimalConverter.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public Nullable<decimal> sheet_amt { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        /// <summary>
        /// oper_date uses the full date-time converter, not the YMD converter that OODetailDTO uses
        /// for its produce and valid dates.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public Nullable<DateTime> oper_date { get; set; }
        public string order_status { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }
        public string reason_no { get; set; }
        public string reason_name { get; set; }
        /// <summary>
        /// 审核状态 audited1审核1 audited2审核2不通过 1, 待审核, 2, 审核1通过, 3, 审核1不通过, 4, 审核2通过,5, 审核2不通过, 9 待处理(500) 10 已发送(200) 11 发送失败(400) 12 取消发送(200) 
        /// </summary>
        public string audit_status { get; set; }
        /// <summary>
        /// db_no appears here and on OOMasterDTO, so the list row and the header expose the same
        /// value.
        /// </summary>
        public string db_no { get; set; }
    }
}
