namespace EVMETOR.ESHOP5.Application.Vip
{
    #region Wxpay
    /// <summary>
    /// Member names match the upper-case trade state strings WeChat Pay returns, so a state string
    /// can be parsed by name; the numbers here are local only.
    /// </summary>
    public enum wxpay_trade_state
    {
        /// <summary>
        /// 支付成功
        /// </summary>
        SUCCESS = 0,

        /// <summary>
        /// 转入退款
        /// </summary>
        REFUND = 1,

        /// <summary>
        /// 未支付
        /// </summary>
        NOTPAY = 2,

        /// <summary>
        /// 已关闭
        /// </summary>
        CLOSED = 3,

        /// <summary>
        /// 已撤销（刷卡支付）
        /// </summary>
        REVOKED = 4,

        /// <summary>
        /// 用户支付中
        /// </summary>
        USERPAYING = 5,

        /// <summary>
        /// 未支付
        /// </summary>
        NOPAY = 6,

        /// <summary>
        /// 支付失败(其他原因，如银行返回失败)
        /// </summary>
        PAYERROR = 7
    }
    #endregion
}
