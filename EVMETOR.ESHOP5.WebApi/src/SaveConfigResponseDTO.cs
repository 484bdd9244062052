namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 不需要传递DTO实体的保存配置DTO
    /// </summary>
    public class SaveConfigResponseDTO : BaseResponseDTO
    {

    }
}
