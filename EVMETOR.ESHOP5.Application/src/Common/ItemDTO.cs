namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 商品数据传输类
    /// </summary>
    public class ItemDTO
    {
        /// <summary>
        /// 原编号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品编号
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
        /// 备注
        /// </summary>
        public string item_rem { get; set; }

        /// <summary>
        /// 厂商ID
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
