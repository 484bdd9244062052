namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 保存时响应数据
    /// </summary>
    public class SaveResponseDTO<TMasterDTO> : BaseResponseDTO
    {
        /// <summary>
        /// 对象
        /// </summary>
        public TMasterDTO master { get; set; }
    }
}
