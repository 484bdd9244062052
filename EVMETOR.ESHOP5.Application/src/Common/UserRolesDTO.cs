namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// Result envelope for user role checks; success tells the caller whether resultData holds a
    /// value or messing holds a message.
    /// </summary>
    public class UserRolesDTO
    {
        /// <summary>
        /// 成功
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public string resultData { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 一般指消息
        /// </summary>
        public string messing { get; set; }
        /// <summary>
        /// These three flags are passed through to the client alongside the result.
        /// </summary>
        public string MobleIsBill { get; set; }
        public string IsMobleIsSpec { get; set; }
        public bool IsAppLogin { get; set; }
    }
}
