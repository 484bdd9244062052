using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// One row per order, style and barcode. Quantities are decimal? because the SUM columns can
    /// come back NULL.
    /// </summary>
    public class RptArrivalRateBarcodeDTO : BaseReportDTO
    {

        public string sheet_no { get; set; }

        // 商品编号
        public string item_no { get; set; }

        // 商品名称
        public string item_name { get; set; }

        /// <summary>
        /// 到货数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 到货金额
        /// </summary>
        public decimal? real_amt { get; set; }

        // 加价金额
        public decimal? plus_amt { get; set; }


        // 税金
        public decimal? tax_amt { get; set; }


        // 订货数量
        public decimal? order_qty { get; set; }

        /// <summary>
        /// 采购单订货金额
        /// </summary>
        public decimal? order_amt { get; set; }

        /// <summary>
        /// 未到数量
        /// </summary>
        public decimal? unreal_qty { get; set; }

        // 未到货金额
        public decimal? unreal_amt { get; set; }

        /// <summary>
        /// 到货率
        /// </summary>
        public decimal? real_rat { get; set; }

        /// <summary>
        /// 条形码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 颜色编号
        /// </summary>
        public string color_id { get; set; }

        /// <summary>
        /// 尺码编号
        /// </summary>
        public string size_id { get; set; }

        /// <summary>
        /// 颜色说明
        /// </summary>
        public string color_name { get; set; }

        /// <summary>
        /// 尺码说明
        /// </summary>
        public string size_name { get; set; }

        /// <summary>
        /// 年份
        /// </summary>
        public string year_no { get; set; }

        /// <summary>
        /// 季节
        /// </summary>
        public string season_no { get; set; }

        /// <summary>
        /// 季节名
        /// </summary>
        public string season_name { get; set; }
    }
}
