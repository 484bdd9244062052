namespace EVMETOR.ESHOP5.PublicComponent
{
    /// <summary>
    /// 微信扫码登录服务
    /// </summary>
    public interface IWeiXinService
    {
        /// <summary>保存门店的公众号商户编码并开通扫码登录</summary>
        object SetWeiXinConfiguration(string shopCode);

        /// <summary>向扫码登录平台登记门店</summary>
        object PostWeiXinConfiguration(string url);

        /// <summary>绑定操作员与微信用户</summary>
        object BindOperWeiXinUser(string operId, string eshopCode);
    }

    /// <summary>
    /// 微信扫码登录的处理结果
    /// </summary>
    public class WeiXinResultDTO
    {
        public bool State { get; set; }

        public string Message { get; set; }
    }
}
