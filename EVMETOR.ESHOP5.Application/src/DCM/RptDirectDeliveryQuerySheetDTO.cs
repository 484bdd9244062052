using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// One row of the direct-delivery sheet report. Property names must match the result-set column
    /// names exactly, because rows and totals are mapped by name. branch_no is the shipping
    /// warehouse and d_branch_no the receiving one. The mo_ amounts are shipped and the mi_ amounts
    /// received. work_date goes through EvmetorDateTimeConverter for JSON.
    /// </summary>
    public class RptDirectDeliveryQuerySheetDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 配货方仓库
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 配货方仓库名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 收货仓库
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 收货仓库名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 关联单号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 单据状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string approve_flag { get; set; }


        /// <summary>
        /// 发货数量
        /// </summary>
        public decimal? mo_qty { get; set; }

        /// <summary>
        /// 发货金额
        /// </summary>
        public decimal? mo_amt { get; set; }

        /// <summary>
        /// 发货无税金额
        /// </summary>
        public decimal? notax_mo_amt { get; set; }

        /// <summary>
        /// 收货数量
        /// </summary>
        public decimal? mi_qty { get; set; }

        /// <summary>
        /// 收货金额
        /// </summary>
        public decimal? mi_amt { get; set; }

        /// <summary>
        /// 收货无税金额
        /// </summary>
        public decimal? notax_mi_amt { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
