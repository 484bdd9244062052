/*
 * Declares request and response envelopes for API calls: the request carries app, tenant and
 * session identifiers, and a new ApiResponse starts with Code 1 and empty strings.
 */
namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public class ApiRequest
    {
        public string AppName { get; set; }
        public string PKV { get; set; }
        public string TenantCode { get; set; }
        public string SessionKey { get; set; }
    }

    public class ApiResponse
    {
        public ApiResponse()
        {
            Code = 1;
            Message = string.Empty;
            ErrorCode = string.Empty;
        }

        public int Code { get; set; }
        public string Message { get; set; }
        public string ErrorCode { get; set; }
    }
}
