/*
 * Looks up one branch's information by id for a POST request. The body must contain a non-blank
 * id. Each validation failure returns early with success false and a message, and any exception
 * from the lookup is likewise reported in the response instead of propagating.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using System;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    public class BranchController : BaseController
    {
        /// <summary>
        /// Separate from the service passed to the base constructor; GetBranchInfoById uses only
        /// this one.
        /// </summary>
        private readonly BranchAppService _branchAppService = new BranchAppService();

        public BranchController()
            : base(new BranchAppService())
        {
        }

        [HttpPost]
        public QueryOneResponseDTO<BranchInfoDTO> GetBranchInfoById([System.Web.Http.FromBody] JObject data)
        {
            QueryOneResponseDTO<BranchInfoDTO> responseDto = new QueryOneResponseDTO<BranchInfoDTO>();
            try
            {
                //参数验证
                if (data == null)
                {
                    responseDto.success = false;
                    responseDto.message = string.Format(Message.ArgNull, "data");
                    return responseDto;
                }

                if (data["id"] == null)
                {
                    responseDto.success = false;
                    responseDto.message = string.Format(Message.ArgNull, "id");
                    return responseDto;
                }

                // Blankness is tested on the trimmed text, but the lookup receives the untrimmed
                // value, so " B01 " is queried with its spaces.
                string value = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(value.Trim()))
                {
                    responseDto.success = false;
                    responseDto.message = string.Format("请输入仓库编码！", value);
                    return responseDto;
                }

                BranchInfoDTO resuDto = _branchAppService.GetBranchInfo(value);
                responseDto.data = resuDto;
                // An unknown id still counts as success: a returned DTO with a blank Id gives
                // count 0, and a filled Id gives count 1.
                responseDto.count = string.IsNullOrWhiteSpace(resuDto.Id) ? 0 : 1;
                responseDto.success = true;
                responseDto.message = string.Empty;
                return responseDto;
            }
            catch (Exception ex)
            {
                responseDto.success = false;
                responseDto.message = ex.Message;
                return responseDto;
            }
        }
    }
}
