namespace EVMETOR.ESHOP5.Application.TS
{
    /// <summary>
    /// 投屏-商品调价跟踪
    /// </summary>
    public class ItemPriceDTO
    {
        /// <summary>序号</summary>
        public int No { get; set; }

        /// <summary>商品名称</summary>
        public string ItemName { get; set; }

        /// <summary>原售价</summary>
        public decimal SalePrice { get; set; }

        /// <summary>调价后价格</summary>
        public decimal Price { get; set; }
    }

    /// <summary>
    /// 投屏-商品调价跟踪（包含昨日销量）
    /// </summary>
    public class ItemPrice2DTO : ItemPriceDTO
    {
        /// <summary>销量</summary>
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// 调价方案查询的一行（方案商品名称、售价，或方案规则值）
    /// </summary>
    public class ItemPrice
    {
        public long No { get; set; }

        public string rule_val { get; set; }

        public string ItemName { get; set; }

        public decimal SalePrice { get; set; }

        public decimal Quantity { get; set; }
    }
}
