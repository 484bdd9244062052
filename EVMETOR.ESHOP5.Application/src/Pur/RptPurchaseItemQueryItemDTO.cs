using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 表示采购分商品查询查询内容数据类。
    /// </summary>
    public class RptPurchaseItemQueryItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 获取或设置商品代码。
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 获取或设置商品名称。
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 获取或设置助记符。
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 获取或设置商品分类名称。
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 获取或设置规格。
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 获取或设置单位代码。
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 获取或设置品牌名称。
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 获取或设置售价。
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 获取或设置采购量。
        /// </summary>
        public decimal? pi_qty { get; set; }

        /// <summary>
        /// 获取或设置采退量。
        /// </summary>
        public decimal? return_qty { get; set; }

        /// <summary>
        /// 获取或设置采购金额。
        /// </summary>
        public decimal? pi_amt { get; set; }

        /// <summary>
        /// 获取或设置采退金额。
        /// </summary>
        public decimal? return_amt { get; set; }

        /// <summary>
        /// 获取或设置赠品量。
        /// </summary>
        public decimal? give_qty { get; set; }

        /// <summary>
        /// 获取或设置应付金额。
        /// </summary>
        public decimal? sub_amt_tax { get; set; }

        /// <summary>
        /// 获取或设置尾差。
        /// </summary>
        public decimal? plus_amt { get; set; }

        /// <summary>
        /// 获取或设置实付量。
        /// </summary>
        public decimal? sub_qty { get; set; }

        /// <summary>
        /// 获取或设置实付金额。
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 获取或设置销售额。
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 获取或设置主供应商。
        /// </summary>
        public string main_supcust { get; set; }

        /// <summary>
        /// 获取或设置商品扩展属性代码01。
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 获取或设置商品扩展属性代码02。
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 获取或设置商品扩展属性代码03。
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 获取或设置商品扩展属性代码04。
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 获取或设置商品扩展属性代码05。
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 获取或设置商品扩展属性代码06。
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 获取或设置实付金额(不含税)。
        /// </summary>
        public decimal? sub_amt_notax { get; set; }

        /// <summary>
        /// 获取或设置最近一次进货时间。
        /// </summary>
        public Nullable<DateTime> last_purchase_time { get; set; }

        /// <summary>
        /// 获取或设置季节。
        /// </summary>
        public string season_no { get; set; }

        /// <summary>
        /// 获取或设置季节名称。
        /// </summary>
        public string season_name { get; set; }

        /// <summary>
        /// 获取或设置价格属性。
        /// </summary>
        public string price_property { get; set; }

        /// <summary>
        /// 获取或设置价格属性名称。
        /// </summary>
        public string price_feature_name { get; set; }

        /// <summary>
        /// 获取或设置年代。
        /// </summary>
        public string age_id { get; set; }

        /// <summary>
        /// 获取或设置年代名称。
        /// </summary>
        public string age_name { get; set; }
    }
}
