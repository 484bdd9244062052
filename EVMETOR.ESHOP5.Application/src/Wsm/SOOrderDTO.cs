using System;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// One row of the sales order query list; sheet_amt is shown only when the operator's price
    /// rights allow it.
    /// </summary>
    public class SOOrderDTO
    {
        /// <summary>
        /// 单据号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 审核
        /// </summary>
        public bool approved { get; set; }
        /// <summary>
        /// 机构名
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 供应商名
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        /// <summary>
        /// 制单人员
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 制单日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 审核人员
        /// </summary>
        public string confirm_manName { get; set; }
        /// <summary>
        /// 单据状态
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }

    }
}
