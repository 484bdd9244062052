using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stock adjustment detail report. It returns one row per sheet line, with totals for quantity
    /// and amount.
    /// </summary>
    public partial class RptStockAdjustQueryTopAppService : BaseReportAppService<RptStockAdjustQueryTopDTO>
    {
        protected override string GetSumSqlString()
        {
            // Only quantity and amount are totalled, and the aliases must match the row properties
            // real_qty and sub_amt.
            return "SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

    }

    public class RptStockAdjustQueryTopDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品副编码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 计量单位编码
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 门店（仓库）名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 损益单编码
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 制单人名称
        /// </summary>
        public string order_name { get; set; }
        /// <summary>
        /// 原因
        /// </summary>
        public string reason { get; set; }
        /// <summary>
        /// 参考进价
        /// </summary>
        public decimal? valid_price { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string db_no { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// 有效期至
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 促销属性编号1
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 促销属性编号2
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 促销属性编号3
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 促销属性编号4
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 促销属性编号5
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 促销属性编号6
        /// </summary>
        public string pro_code6 { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 颜色编码
        /// </summary>
        public string color_id { get; set; }
        /// <summary>
        /// 尺码编码
        /// </summary>
        public string size_id { get; set; }
        /// <summary>
        /// 颜色名称
        /// </summary>
        public string color_name { get; set; }
        /// <summary>
        /// 尺码名称
        /// </summary>
        public string size_name { get; set; }
        /// <summary>
        /// 年份编码
        /// </summary>
        public string year_no { get; set; }
        /// <summary>
        /// 季节编码
        /// </summary>
        public string season_no { get; set; }
        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }
    }
}
