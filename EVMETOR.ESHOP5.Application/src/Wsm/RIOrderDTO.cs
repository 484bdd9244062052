using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// One row of the RI order list. approved and audit_status are separate fields and nothing here
    /// keeps them in agreement. Only sheet_amt and oper_date use the shared converters.
    /// </summary>
    public class RIOrderDTO
    {
        /// <summary>
        /// 单据号码
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 是否已审
        /// </summary>
        public bool approved { get; set; }
        /// <summary>
        /// 分部名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 销货金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        /// <summary>
        /// 制单人名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 制单时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 复核人姓名
        /// </summary>
        public string confirm_manName { get; set; }
        /// <summary>
        /// 订单状态
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 销货备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 审核状态(1-审核)
        /// </summary>
        public string audit_status { get; set; }
    }
}
