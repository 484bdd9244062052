using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One batch of texts: a single title, content and bonus amount sent to every member in Vips.
    /// </summary>
    public class SMSInfo
    {
        /// <summary>
        /// 短信标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 短信内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 赠送积分
        /// </summary>
        public string Loan { get; set; }
        /// <summary>
        /// 操作人编码
        /// </summary>
        public string OperId { get; set; }

        public List<SMSVipInfo> Vips { get; set; }
    }
}
