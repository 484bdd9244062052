using System.Collections.Generic;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 导入响应：导入得到的明细，及无效记录文件
    /// </summary>
    public class ImportResponseDTO<T> : BaseResponseDTO
    {
        public ImportResponseDTO()
        {
            details = new List<T>();
        }

        public List<T> details { get; set; }

        /// <summary>无效记录导出文件</summary>
        public string filePath { get; set; }
    }
}
