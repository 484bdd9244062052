namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Two send paths: one builds the message from SMSInfo and reports failure text through msg,
    /// the other calls a ready-made URL.
    /// </summary>
    public interface ISMS
    {
        /// <summary>
        /// 06001 - 短信发送
        /// </summary>
        /// <param name="info"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        bool Send(EVMETOR.ESHOP5.Application.Vip.SMSInfo info, out string msg);

        /// <summary>
        /// 短信发送
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        bool Send(string url);
    }
}
