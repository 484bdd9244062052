namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 支付宝条码支付请求(发往支付服务 PayServer)
    /// </summary>
    public class PayInfo
    {
        public string app_name { get; set; }
        public string softdog_id { get; set; }
        public string partner { get; set; }
        public string md5key { get; set; }
        public string flow_no { get; set; }
        public string out_request_no { get; set; }
        public string order_title { get; set; }
        public string bar_code { get; set; }
        public decimal pay_amt { get; set; }
        public string version { get; set; }
        public string request_data { get; set; }
    }

    /// <summary>
    /// 支付宝支付服务的应答
    /// </summary>
    public class ReturnPayInfo
    {
        /// <summary>T 成功，F 失败</summary>
        public string is_success { get; set; }
        public string result_code { get; set; }
        public string error { get; set; }
        public string detail_error_des { get; set; }
    }

    /// <summary>
    /// 微信刷卡支付请求(发往支付服务 wxpay)
    /// </summary>
    public class WxPayInfo
    {
        public string app_name { get; set; }
        public string appid { get; set; }
        public string sub_appid { get; set; }
        public string mch_id { get; set; }
        public string sub_mch_id { get; set; }
        public string key { get; set; }
        public string wxpay_serverip { get; set; }
        public string softdog_id { get; set; }
        public string sell_way { get; set; }
        public string branch_no { get; set; }
        public string flow_no { get; set; }
        public string out_trade_no { get; set; }
        public string auth_code { get; set; }
        public string body { get; set; }
        public string nonce_str { get; set; }
        /// <summary>支付金额(分)</summary>
        public int total_fee { get; set; }
        /// <summary>退款金额(分)</summary>
        public int refund_fee { get; set; }
        public string version { get; set; }
        public string request_data { get; set; }

        public WxPayInfo ShallowCopy()
        {
            return (WxPayInfo)MemberwiseClone();
        }
    }

    /// <summary>
    /// 微信支付服务的应答
    /// </summary>
    public class WxPayReturnInfo
    {
        public string return_code { get; set; }
        public string return_msg { get; set; }
        public string result_code { get; set; }
        public string err_code { get; set; }
        public string err_code_des { get; set; }
        public string transaction_id { get; set; }
        public string trade_state { get; set; }
    }
}
