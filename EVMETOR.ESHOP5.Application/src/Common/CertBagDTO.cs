namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 证件包数据传输类
    /// </summary>
    public class CertBagDTO
    {
        /// <summary>
        /// 证件包ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 证件包名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 证件包价格
        /// </summary>
        public decimal? price { get; set; }
    }
}
