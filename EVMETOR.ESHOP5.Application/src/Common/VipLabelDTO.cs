namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 会员标签
    /// </summary>
    public class VipLabelDTO
    {
        /// <summary>
        /// id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 标签名称
        /// </summary>
        public string name { get; set; }
    }
}
