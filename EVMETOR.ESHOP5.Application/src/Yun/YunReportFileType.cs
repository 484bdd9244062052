namespace EVMETOR.ESHOP5.Application.Yun
{
    /// <summary>
    /// 云报表文件类型
    /// </summary>
    public enum YunReportFileType
    {
        /// <summary>
        /// 网格文件
        /// </summary>
        GridJson,

        /// <summary>
        /// 打印文件
        /// </summary>
        PrintJson,

        /// <summary>
        /// 报表的查询语句
        /// </summary>
        RawSql,

        /// <summary>
        /// Stimulsoft 打印模板
        /// </summary>
        Stimulsoft
    }
}
