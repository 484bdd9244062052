namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 表格列对齐（名称即前端 align 的取值）
    /// </summary>
    public enum GridAlignType
    {
        left,
        center,
        right,
    }

    /// <summary>
    /// 表格列内容对齐
    /// </summary>
    public enum GridColAlign
    {
        left,
        center,
        right,
    }

    /// <summary>
    /// 表格列标题对齐
    /// </summary>
    public enum GridColHeadAlign
    {
        left,
        center,
        right,
    }

    /// <summary>
    /// 表格列格式（名称即前端 formatter 的取值，对应系统设置的数量、单价、金额格式）
    /// </summary>
    public enum GridFormaters
    {
        qty,
        price,
        amount,
    }

    /// <summary>
    /// 列格式类型（同 GridFormaters）
    /// </summary>
    public enum FormatterType
    {
        qty,
        price,
        amount,
    }

    /// <summary>
    /// 表格列开关（是/否），存为 "1"/"0"
    /// </summary>
    public enum EnableType
    {
        否 = 0,
        是 = 1,
    }

    /// <summary>
    /// EnableType 扩展
    /// </summary>
    public static class EnableTypeExtension
    {
        /// <summary>
        /// 表格列设置中的取值："1" 或 "0"
        /// </summary>
        public static string GetEnableString(this EnableType value)
        {
            return ((int)value).ToString();
        }
    }
}
