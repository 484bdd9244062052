namespace EVMETOR.Common
{
    /// <summary>
    /// 字符串判断
    /// </summary>
    public static class StrHelper
    {
        /// <summary>
        /// 字符串不为 null 也不为空
        /// </summary>
        public static bool StrIsNoEmpty(string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }
}
