using System.Collections.Generic;
using EVMETOR.ESHOP5.Application;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 表格列设置响应
    /// </summary>
    public class LoadGridColumnsResponseDTO : BaseResponseDTO
    {
        public LoadGridColumnsResponseDTO()
        {
            columns = new List<GridColumnDTO>();
        }

        public List<GridColumnDTO> columns { get; set; }
    }
}
