using System.Collections.Generic;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 列不固定的报表查询响应：行与合计行为动态对象
    /// </summary>
    public class YunGridResponseDTO<T> : BaseResponseDTO
    {
        public YunGridResponseDTO()
        {
            rows = new List<object>();
            footer = new List<object>();
            otherInfo = new List<object>();
        }

        public List<object> rows { get; set; }

        public int total { get; set; }

        public List<object> footer { get; set; }

        public List<object> otherInfo { get; set; }
    }
}
