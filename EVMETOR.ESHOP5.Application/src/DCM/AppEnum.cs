namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 单据类型(trans_no)
    /// </summary>
    public enum AppEnum
    {
        /// <summary>退货单</summary>
        TY
    }

    public static class AppEnumExtension
    {
        /// <summary>
        /// 单据类型在单据表(trans_no)中的取值
        /// </summary>
        public static string GetStringValue(this AppEnum value)
        {
            return value.ToString();
        }
    }
}
