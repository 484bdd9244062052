namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 按编码取商品的响应：匹配的商品数及唯一匹配时的商品
    /// </summary>
    public class GetItemsResponseDTO<T> : BaseResponseDTO
    {
        public int itemCount { get; set; }

        public T item { get; set; }
    }
}
