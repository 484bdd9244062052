namespace EVMETOR.ESHOP5.Application.Stm
{
    using Core;

    /// <summary>
    ///     RPT_STOCK_SEL_BRAND_25/库存查询品牌
    /// </summary>
    public class RptStockQueryBrandDTO : BaseReportDTO
    {
        /// <summary>
        ///     品牌编码
        /// </summary>
        public string item_brand { set; get; }

        /// <summary>
        ///     品牌名称
        /// </summary>
        public string item_brandname { set; get; }

        /// <summary>
        ///     分店库存总量
        /// </summary>
        public decimal? stock_qty { set; get; }

        /// <summary>
        ///     超拨量
        /// </summary>
        public decimal? large_qty { set; get; }

        /// <summary>
        ///     分店库存金额
        /// </summary>
        public decimal? stock_amt { set; get; }

        /// <summary>
        ///     进店库存金额
        /// </summary>
        public decimal? jcstock_amt { set; get; }

        /// <summary>
        ///     外展进店库存
        /// </summary>
        public decimal? jcstock_qty { set; get; }

        /// <summary>
        ///     途货量
        /// </summary>
        public decimal? on_the_way_qty { set; get; }

        /// <summary>
        ///     合计
        /// </summary>
        public decimal? sum_stock_qty { set; get; }

        /// <summary>
        ///     未税库存金额
        /// </summary>
        public decimal? nottax_amt { set; get; }

        /// <summary>
        ///     STPOS库存金额
        /// </summary>
        public decimal? stpos_amt { set; get; }
    }
}
