namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Stock row at item level, carrying the supplier name. Quantities and prices are nullable, so
    /// a missing value stays null instead of reading as zero.
    /// </summary>
    public partial class RptStockQueryForItemDTO: Core.BasePhoneReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 库存金额
        /// </summary>
        public decimal? stock_amt { get; set; }
        /// <summary>
        /// 吊牌价
        /// </summary>
        public decimal? price { get; set; }
        /// <summary>
        /// 销售价
        /// </summary>
        public decimal? sale_price { get; set; }
    }
}
