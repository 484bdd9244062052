using System.Collections.Generic;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 修改响应：修改后的数据
    /// </summary>
    public class ModifyResponseDTO<T> : BaseResponseDTO
    {
        public T Data { get; set; }
    }

    /// <summary>
    /// 返回一组数据的修改响应
    /// </summary>
    public class ModifyResponseListDTO<T> : BaseResponseDTO
    {
        public ModifyResponseListDTO()
        {
            rows = new List<T>();
        }

        public List<T> rows { get; set; }

        public int total { get; set; }

        public List<T> Data { get; set; }
    }
}
