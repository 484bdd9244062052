namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 赠品信息
    /// </summary>
    public class GiftGoodsDTO
    {
        /// <summary>
        /// 条码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 分类码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string item_name { get; set; }
    }
}
