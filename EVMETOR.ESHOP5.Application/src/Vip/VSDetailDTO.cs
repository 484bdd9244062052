namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 促销单明细DTO
    /// </summary>
    public class VSDetailDTO
    {
        /// <summary>
        /// 促销单号
        /// </summary>
        public string SheetNo { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        public string ItemNo { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// 售价
        /// </summary>
        public decimal? SalePrice { get; set; }

        /// <summary>
        /// 会员数量
        /// </summary>
        public decimal? VipQty { get; set; }

        /// <summary>
        /// 原售价
        /// </summary>
        public decimal? Ori_Sale_Price { get; set; }
    }
}
