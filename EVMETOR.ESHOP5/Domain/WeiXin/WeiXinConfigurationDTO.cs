using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Domain.WeiXin
{
    /// <summary>
    /// 门店开通微信扫码登录时向登录平台登记的内容
    /// </summary>
    public class WeiXinConfigurationDTO
    {
        /// <summary>
        /// 加密锁号
        /// </summary>
        public string LockNo { get; set; }

        /// <summary>
        /// 数据库名
        /// </summary>
        public string DataName { get; set; }

        /// <summary>
        /// 产品类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 扫码后的跳转地址
        /// </summary>
        public string RedirectUri { get; set; }

        /// <summary>
        /// 绑定结果的回报地址
        /// </summary>
        public string ReportUri { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string ShopName { get; set; }

        /// <summary>
        /// 登记请求的 JSON 正文
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
