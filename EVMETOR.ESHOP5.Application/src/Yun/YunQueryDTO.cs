namespace EVMETOR.ESHOP5.Application.Yun
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 报表查询结果类
    /// </summary>
    public class YunQueryDTO
    {
        /// <summary>
        /// 表格行数据
        /// </summary>
        public List<object> Rows { get; set; }
        /// <summary>
        /// 表格合计数据行
        /// </summary>
        public List<object> Feet { get; set; }
        /// <summary>
        /// 查询总行数
        /// </summary>
        public Int32 RowCount { get; set; }
        /// <summary>
        /// 列数据
        /// </summary>
        public List<GridColumnDTO> Columns { get; set; }
    }
}
