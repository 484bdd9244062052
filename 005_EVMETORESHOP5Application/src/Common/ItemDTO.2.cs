namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// Item summary. sale_price is nullable, so an item without a retail price reports null, not
    /// zero. All other fields are strings and default to null.
    /// </summary>
    public class ItemDTO
    {
        /// <summary>
        /// 己方条码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 分类码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 货号
        /// </summary>
        public string item_rem { get; set; }

        /// <summary>
        /// 产商
        /// </summary>
        public string item_supcust { get; set; }


        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 产地
        /// </summary>
        public string product_area { get; set; }
    }
}
