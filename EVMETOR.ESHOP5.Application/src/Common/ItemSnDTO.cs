namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 商品序列号DTO
    /// </summary>
    public class ItemSnDTO
    {
        /// <summary>
        /// Id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 原编号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
    }
}
