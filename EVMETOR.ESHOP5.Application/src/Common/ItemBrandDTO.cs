namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 品牌DTO
    /// </summary>
    public class ItemBrandDTO
    {
        /// <summary>
        /// 品牌编码
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 父级ID
        /// </summary>
        public string pid { get; set; }
    }
}
