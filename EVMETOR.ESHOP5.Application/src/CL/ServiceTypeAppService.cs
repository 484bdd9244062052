/*
 * Finds one service type by its number through the repository field. A blank number returns an
 * InvalidParameter result with the ArgNull message. The number is used untrimmed, and no match
 * gives a Result whose Data is null rather than an error.
 */
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.CL
{
    public partial class ServiceTypeAppService
    {
        private readonly EvmetorRepository _evmetorRepository;

        public Result<ServiceTypeDTO> Find(string typeNo)
        {
            if (string.IsNullOrWhiteSpace(typeNo))
            {
                return new Result<ServiceTypeDTO>(StateCode.InvalidParameter, string.Format(Message.ArgNull, "typeNo"));
            }

            var entity = _evmetorRepository.t_cl_service_type.Find(typeNo);
            return new Result<ServiceTypeDTO>
            {
                Data = entity == null ? null : ToDto(entity)
            };
        }

        #region 映射
        #endregion
    }
}
