namespace EVMETOR.ESHOP5.Application.Stm
{
    using Core;
    using EVMETOR.ESHOP5.Common;
    using System;

    /// <summary>
    ///     RPT_STOCK_INOUT_24/库存明细查询
    /// </summary>
    public class RptStockInOutDTO : BaseReportDTO
    {
        /// <summary>
        ///     商品编码
        /// </summary>
        public string item_no { set; get; }

        /// <summary>
        ///     分店编码
        /// </summary>
        public string branch_no { set; get; }

        /// <summary>
        ///     分店名称
        /// </summary>
        public string branch_name { set; get; }

        /// <summary>
        ///     单据编码
        /// </summary>
        public string sheet_no { set; get; }

        /// <summary>
        ///     条码
        /// </summary>
        public string item_subno { set; get; }

        /// <summary>
        ///     商品名称
        /// </summary>
        public string item_name { set; get; }

        /// <summary>
        ///     配码数编码
        /// </summary>
        public string c_item_no { set; get; }

        /// <summary>
        ///     配码数条码
        /// </summary>
        public string c_item_subno { set; get; }

        /// <summary>
        ///     配码数名称
        /// </summary>
        public string c_item_name { set; get; }

        /// <summary>
        ///     单位编码
        /// </summary>
        public string unit_no { set; get; }

        /// <summary>
        ///     商品规格
        /// </summary>
        public string item_size { set; get; }

        /// <summary>
        ///     生产日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { set; get; }

        /// <summary>
        ///     允销日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { set; get; }

        /// <summary>
        ///     单据类型名称
        /// </summary>
        public string trans_name { set; get; }

        /// <summary>
        ///     单据操作日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { set; get; }

        /// <summary>
        ///     进货数量
        /// </summary>
        public decimal? in_qty { set; get; }

        /// <summary>
        ///     出货数量
        /// </summary>
        public decimal? out_qty { set; get; }

        /// <summary>
        ///     结余数量
        /// </summary>
        public decimal? rest_qty { set; get; }

        /// <summary>
        ///     结余数量(当前)
        /// </summary>
        public decimal? balance_qnty { set; get; }

        /// <summary>
        ///     进价
        /// </summary>
        public decimal? in_price { set; get; }

        /// <summary>
        ///     进价合计
        /// </summary>
        public decimal? in_amt { set; get; }

        /// <summary>
        ///     零售价
        /// </summary>
        public decimal? sale_price { set; get; }

        /// <summary>
        ///     分类编码
        /// </summary>
        public string item_clsno { set; get; }

        /// <summary>
        ///     分类名称
        /// </summary>
        public string item_clsname { set; get; }

        /// <summary>
        ///     品牌编码
        /// </summary>
        public string item_brand { set; get; }

        /// <summary>
        ///     品牌名称
        /// </summary>
        public string item_brandname { set; get; }

        /// <summary>
        ///     供应商编码
        /// </summary>
        public string supcust_no { set; get; }

        /// <summary>
        ///     供应商名称
        /// </summary>
        public string sup_name { set; get; }

        /// <summary>
        ///     备注
        /// </summary>
        public string memo { set; get; }


        #region 自定义属性

        /// <summary>
        /// Extension attribute slots pro_code1 to pro_code6. They are plain strings with no
        /// converter, so their values are passed through as the query returns them.
        /// </summary>
        public string pro_code1 { set; get; }
        public string pro_code2 { set; get; }
        public string pro_code3 { set; get; }
        public string pro_code4 { set; get; }
        public string pro_code5 { set; get; }

        /// <summary>
        /// pro_code6 is the last slot. A seventh column would need its own property here before it
        /// could appear in this row.
        /// </summary>
        public string pro_code6 { set; get; }

        #endregion 商品扩展属性


        /// <summary>
        ///     条码
        /// </summary>

        public string item_barcode { get; set; }

        /// <summary>
        ///  颜色ID
        /// </summary>

        public string color_id { get; set; }

        /// <summary>
        /// 尺码ID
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
        /// 商品年份-产品年份/波段
        /// </summary>
        public string year_no { get; set; }

        /// <summary>
        /// 商品季节-产品季节
        /// </summary>
        public string season_no { get; set; }

        /// <summary>
        /// 商品季节名称-产品季节名称
        /// </summary>
        public string season_name { get; set; }
    }
}
