using System.Collections.Generic;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 列不固定的报表查询响应：行与合计行为动态对象（替代基类中按 T 类型的 rows、footer）
    /// </summary>
    public class YunGridResponseDTO<T> : GridResponseDTO<T>
    {
        public YunGridResponseDTO()
        {
            rows = new List<object>();
            footer = new List<object>();
        }

        public new List<object> rows { get; set; }

        public new List<object> footer { get; set; }
    }
}
