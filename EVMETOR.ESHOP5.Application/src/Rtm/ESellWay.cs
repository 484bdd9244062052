using System.ComponentModel;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售方式
    /// </summary>
    public enum ESellWay
    {
        /// <summary>
        /// 销售方式A
        /// </summary>
        [Description("销售")]
        A = 1,
        /// <summary>
        /// 销售方式B
        /// </summary>
        [Description("退货")]
        B = 2,
        /// <summary>
        /// 销售方式C
        /// </summary>
        [Description("赠送")]
        C = 3,
        /// <summary>
        /// 销售方式D
        /// </summary>
        [Description("")]
        D = 4,
    }
}
