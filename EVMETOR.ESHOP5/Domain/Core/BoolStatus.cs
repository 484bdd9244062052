namespace EVMETOR.ESHOP5.Domain.Core
{
    /// <summary>
    /// 是/否类标志列(如 t_bd_item_info.combine_sta)的取值
    /// </summary>
    public static class BoolStatus
    {
        /// <summary>否</summary>
        public const string False = "0";
        /// <summary>是</summary>
        public const string True = "1";
    }
}
