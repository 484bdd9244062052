namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 商品单位数据传输类
    /// </summary>
    public class ItemUnitDTO
    {
        /// <summary>
        /// 单位ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 单位名称
        /// </summary>
        public string name { get; set; }
    }
}
