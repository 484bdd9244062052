/*
 * Carries one summary row of a sheet: number, approval flag, branches, supplier, amount, operator,
 * status, memo, reason and audit status. Only sheet_amt and oper_date get custom Newtonsoft.Json
 * converters.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 对账单汇总
    /// </summary>
    public partial class JOOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_name { get; set; }
        public string sup_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        /// <summary>
        /// Uses the full date-time converter, unlike the year-month-day converter applied to detail
        /// dates.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string order_status { get; set; }
        public string memo { get; set; }
        public string reason_no { get; set; }
        public string reason_name { get; set; }

        /// <summary>
        /// 右键GROUP:Online-报损对账审核用
        /// </summary>
        public string audit_status { get; set; }
    }
}
