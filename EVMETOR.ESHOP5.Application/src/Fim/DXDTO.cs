/*
 * Declares the data shapes for DX sheets: a detail line with per-item sale, actual and supplier
 * rebate amounts and tax, a master header with a period and tax totals, and a list row. start_date
 * and end_date use the project's year-month-day JSON converter, while the other dates use its
 * date-time converter. The list row's sheet_amt uses the decimal converter. The property summaries
 * give how the tax-inclusive, tax-exclusive and tax amounts relate.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class DXDetailDTO : BaseSheetDetailDTO
    {
        public string item_subno { get; set; }
        public string item_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string item_no { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amount { get; set; }
        public decimal? ac_amount { get; set; }
        public decimal? sup_ly_rate { get; set; }
        public decimal? sup_ly_amount { get; set; }
        public decimal? tax { get; set; }
        public decimal? num1 { get; set; }
        /// <summary>
        /// Unlike num1, num2 is a non-nullable decimal and stays 0 when no value is supplied.
        /// </summary>
        public decimal num2 { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }



        /// <summary>
        /// 含税金额（含税金额）=供应商让利金额+售价金额
        /// </summary>
        public decimal? tax_amount { get; set; }
    }

    public class DXMasterDTO : BaseSheetMasterDTO
    {
        /// <summary>
        /// The master carries both a bool isApproved and the raw approve_flag string.
        /// </summary>
        public bool isApproved { get; set; }
        public string approve_flag { get; set; }

        /// <summary>
        /// 是否支出，专柜来货，-1：退货，1：收货
        /// </summary>
        public int? inout_flag { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? start_date { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? end_date { get; set; }
        /// <summary>
        /// 单据明细行数
        /// </summary>
        public decimal? num1 { get; set; }

        /// <summary>
        /// 单据商品总数量
        /// </summary>
        public decimal? num2 { get; set; }

        /// <summary>
        /// 不含税金额=将低扣率香烟金额+不能低扣金额+按售价折扣商品合计金额+单独定价合计金额
        /// </summary>
        public decimal? notax_amt { get; set; }

        /// <summary>
        /// 税额=将低扣率香烟金额x税率+不能低扣金额x税率+按售价折扣商品合计金额x税率+单独定价合计金额x税率
        /// </summary>
        public decimal? tax_amt { get; set; }

        public decimal? sum_amount { get; set; }
        public decimal? get_amt { get; set; }

        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 含税金额=不含税金额+税额
        /// </summary>
        public decimal? withtax_amt { get; set; }



        /// <summary>
        /// 开户行
        /// </summary>
        public string sup_acct_back { get; set; }
        /// <summary>
        /// 账号
        /// </summary>
        public string sup_acct_no { get; set; }
        /// <summary>
        /// 税号
        /// </summary>
        public string sup_tax_no { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string sup_addr { get; set; }

        public string other2 { get; set; }
        public string audit_status { get; set; }
    }

    /// <summary>
    /// List row for DX sheets; unlike DPOrderDTO, it has no settlement_status.
    /// </summary>
    public class DXOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }
        public string sup_name { get; set; }
    }
}
