using System.ComponentModel;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售类型
    /// </summary>
    public enum ESpecName
    {
        /// <summary>
        /// 议价
        /// </summary>
        [Description("议价")]
        PC = 0,
        /// <summary>
        /// 手工折扣
        /// </summary>
        [Description("手工折扣")]
        PD = 2,
        /// <summary>
        /// 会员价
        /// </summary>
        [Description("会员价")]
        PV = 3,
        /// <summary>
        /// Empty description, so showing the description of IS_NULL yields a blank label rather
        /// than a sale type name.
        /// </summary>
        [Description("")]
        IS_NULL = 4,
    }
}
