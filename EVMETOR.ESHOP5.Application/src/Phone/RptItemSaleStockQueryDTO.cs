using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 销售库存统计
    /// </summary>
    public class RptItemSaleStockQueryDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 商品编号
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
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 进价
        /// </summary>
        public decimal? price { get; set; }
        /// <summary>
        /// 销价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// Barcode, size and color fields are per-variant columns returned alongside the item
        /// totals.
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 尺码
        /// </summary>

        public string size_id { get; set; }
        /// <summary>
        /// Display name paired with size_id.
        /// </summary>
        public string size_name { get; set; }
        /// <summary>
        /// 颜色
        /// </summary>
        public string color_id { get; set; }
        /// <summary>
        /// Display name paired with color_id.
        /// </summary>
        public string color_name { get; set; }
    }
}
