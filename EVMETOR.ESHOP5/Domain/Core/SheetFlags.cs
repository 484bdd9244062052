namespace EVMETOR.ESHOP5.Domain.Core
{
    /// <summary>
    /// 单据审核标志(approve_flag)
    /// </summary>
    public static class ApproveFlag
    {
        /// <summary>未审核</summary>
        public const string NotApproved = "0";
        /// <summary>已审核</summary>
        public const string Approved = "1";
    }

    /// <summary>
    /// 单据执行状态(order_status)
    /// </summary>
    public static class OrderStatus
    {
        /// <summary>未执行</summary>
        public const string Not = "0";
        /// <summary>全部已处理</summary>
        public const string OK = "3";
        /// <summary>全部终止</summary>
        public const string Stop = "5";
    }

    /// <summary>
    /// 校验失败时需要前台定位的单元格：行的键与字段名
    /// </summary>
    public class FocusHelper
    {
        public System.Collections.Generic.Dictionary<string, string> key { get; set; }
        public string field { get; set; }
    }

    /// <summary>
    /// 领域通用常量：开关类参数、标志的取值
    /// </summary>
    public static class CommonDomainConst
    {
        public const string Zero = "0";
        public const string One = "1";
    }
}
