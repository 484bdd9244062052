namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 打印次数累加响应：累加后的单据主表
    /// </summary>
    public class IncPrintNumResponseDTO<TMasterDTO> : BaseResponseDTO
    {
        public TMasterDTO master { get; set; }
    }
}
