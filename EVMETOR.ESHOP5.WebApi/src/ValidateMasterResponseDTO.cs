/*
 * Response type adding no members to BaseResponseDTO; its constructor only calls the base
 * constructor.
 */
using System.Web;

namespace EVMETOR.ESHOP5.WebApi
{
    public class ValidateMasterResponseDTO : BaseResponseDTO
    {
        public ValidateMasterResponseDTO() : base()
        {
        }
    }
}
