namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 图表数据响应
    /// </summary>
    public class ListChartResponseDTO<T> : BaseResponseDTO
    {
        public string title { get; set; }

        public T data { get; set; }
    }
}
