using System.Collections.Generic;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 表格分页查询响应：当前页的行、总行数与合计行
    /// </summary>
    /// <typeparam name="T">行的类型</typeparam>
    public class GridResponseDTO<T> : BaseResponseDTO
    {
        public GridResponseDTO()
        {
            rows = new List<T>();
            footer = new List<T>();
            otherInfo = new List<object>();
        }

        /// <summary>当前页数据</summary>
        public List<T> rows { get; set; }

        /// <summary>总行数</summary>
        public int total { get; set; }

        /// <summary>合计行</summary>
        public List<T> footer { get; set; }

        /// <summary>其它附带信息</summary>
        public List<object> otherInfo { get; set; }
    }
}
