namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 赠品数据传输类
    /// </summary>
    public class GiftGoodsDTO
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
    }
}
