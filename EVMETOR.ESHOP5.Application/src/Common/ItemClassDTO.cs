namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 商品分类DTO
    /// </summary>
    public class ItemClassDTO
    {
        /// <summary>
        /// 分类编码
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 分类名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 父级ID
        /// </summary>
        public string pid { get; set; }


    }
}
