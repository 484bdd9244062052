using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 验证器
    /// </summary>
    public class ValidatorDTO : BaseResponseDTO
    {
    }
}
