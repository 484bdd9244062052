using System;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// KB调价指导单
    /// </summary>
    public class KBOrderDTO
    {
        /// <summary>
        ///  单号
        /// </summary> 
        public string sheet_no { get; set; }

        /// <summary>
        /// 是否审批
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 确认人
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string supcust_name { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string audit_status { get; set; }
    }
}
