using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.CL
{
    /// <summary>
    /// 表格分页参数
    /// </summary>
    public class GridPager
    {
        /// <summary>
        /// 页码（从 1 开始）
        /// </summary>
        public int page { get; set; }

        /// <summary>
        /// 每页行数
        /// </summary>
        public int rows { get; set; }

        /// <summary>
        /// 不分页（取全部）
        /// </summary>
        public bool IgoredPager { get; set; }

        /// <summary>
        /// 跳过的行数
        /// </summary>
        public int RowFrom { get { return page > 1 ? (page - 1) * rows : 0; } }

        /// <summary>
        /// 本页取的行数
        /// </summary>
        public int RowTo { get { return rows; } }
    }

    /// <summary>
    /// 一页数据与符合条件的总行数
    /// </summary>
    public class ListPage<T>
    {
        public ListPage(List<T> data, GridPager pager, int count)
        {
            rows = data;
            total = count;
            page = pager.page;
            pageSize = pager.rows;
        }

        public List<T> rows { get; set; }

        public int total { get; set; }

        public int page { get; set; }

        public int pageSize { get; set; }
    }
}
