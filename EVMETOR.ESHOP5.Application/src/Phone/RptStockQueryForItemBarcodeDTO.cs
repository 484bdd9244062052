namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Stock row at barcode level. It adds barcode, size and colour ids and names to the item-level
    /// fields. Amounts are nullable so an absent value stays null rather than zero.
    /// </summary>
    public class RptStockQueryForItemBarcodeDTO: Core.BasePhoneReportDTO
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

        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 尺码编号
        /// </summary>
        public string size_id { get; set; }

        /// <summary>
        /// 尺码名称
        /// </summary>
        public string size_name { get; set; }

        /// <summary>
        /// 色系编号
        /// </summary>
        public string color_id { get; set; }

        /// <summary>
        /// 色系名称
        /// </summary>
        public string color_name { get; set; }
    }
}
