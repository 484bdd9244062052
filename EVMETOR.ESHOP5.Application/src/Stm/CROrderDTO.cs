using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Flat list row for stock-check orders. It does not derive from a base DTO, so every column
    /// shown must be declared here.
    /// </summary>
    public class CROrderDTO
    {
        /// <summary>
        /// 单据号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 审核标志
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 分店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 调配分店编码
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 调配分店名称
        /// </summary>
        public string d_branch_name { get; set; }

        public string sup_name { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 操作员编码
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
        /// 确认人名称
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 起始盘点序号
        /// </summary>
        public string check_no { get; set; }
         
    }
}
