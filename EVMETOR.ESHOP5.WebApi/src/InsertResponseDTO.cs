namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 新增响应：新增后的数据
    /// </summary>
    public class InsertResponseDTO<T> : BaseResponseDTO
    {
        public T Data { get; set; }
    }
}
