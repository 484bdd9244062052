using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Row of the brand sales report. Some grid column field strings name these properties, so
    /// renaming sale_amt, avg_profit_amt or a rate property unbinds that column. The money,
    /// quantity and rate values are nullable and may be absent.
    /// </summary>
    public class RptSalePriceBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 分割
        /// </summary>
        public string col_split { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set;}

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 销售占比
        /// </summary>
        public decimal? sale_amt_rate { get; set; }

        /// <summary>
        /// 数量占比
        /// </summary>
        public decimal? sale_qty_rate { get; set; }

        /// <summary>
        /// 毛利额占比
        /// </summary>
        public decimal? avg_profit_amt_rate { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }

    }
}
