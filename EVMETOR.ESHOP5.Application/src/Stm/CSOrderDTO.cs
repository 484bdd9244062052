using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 调价单
    /// </summary>
    public class CSOrderDTO
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 是否审核
        /// </summary>
        public bool approved { get; set; }
        /// <summary>
        /// 店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 店名
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 调价店号
        /// </summary>
        public string d_branch_no { get; set; }
        /// <summary>
        /// 调价店名
        /// </summary>
        public string d_branch_name { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 调价金额
        /// </summary> 
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 单据状态
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_manName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 审批状态
        /// </summary>
        public string audit_status { get; set; }
    }
}
