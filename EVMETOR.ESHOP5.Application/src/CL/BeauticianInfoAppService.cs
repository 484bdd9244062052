/*
 * Looks up and deletes beautician records through a repository that each service instance creates
 * for itself, and wraps every outcome in a Result holding a state code and a message. Find and
 * Remove both reject a blank number before they touch the repository. Find maps the entity to a
 * DTO whose status becomes display text, while Remove deletes the entity and saves at once.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.CL
{
    public partial class BeauticianInfoAppService
    {
        private readonly EvmetorRepository _evmetorRepository;

        public BeauticianInfoAppService()
        {
            _evmetorRepository = new EvmetorRepository();
        }

        public Result<BeauticianInfoDTO> Find(string beauticianNo)
        {
            if (string.IsNullOrWhiteSpace(beauticianNo))
            {
                return new Result<BeauticianInfoDTO>(StateCode.InvalidParameter, string.Format(Message.ArgNull, "beauticianNo"));
            }

            // The number is passed untrimmed, so a padded value such as " B01" may miss a record
            // that Remove would still find.
            var typeInfo = _evmetorRepository.t_cl_beautician_info.Find(beauticianNo);
            // A missing record comes back as a failure with a message, not as a success with null
            // data.
            if (typeInfo == null)
            {
                return new Result<BeauticianInfoDTO>(false.ToStateCode(), "技师信息不存在。");
            }
            return new Result<BeauticianInfoDTO>
            {
                Data = ToDto(typeInfo)
            };
        }

        public Result Remove(string beauticianNo)
        {
            if (string.IsNullOrWhiteSpace(beauticianNo))
            {
                return new Result<BeauticianInfoDTO>(StateCode.InvalidParameter, string.Format(Message.ArgNull, "beauticianNo"));
            }
            // Unlike Find, the number is trimmed first, so " B01 " looks up "B01".
            var entity = _evmetorRepository.t_cl_beautician_info.Find(beauticianNo.Trim());
            if (entity == null)
            {
                return new Result(false.ToStateCode(), "技师信息删除失败。");
            }
            _evmetorRepository.t_cl_beautician_info.Remove(entity);
            // Success means SaveChanges reported at least one affected row, and zero rows gives
            // the failure message.
            var success = _evmetorRepository.SaveChanges()>0;
            var message =  success?"技师信息已成功删除。":"技师信息删除失败。";
            return new Result(success.ToStateCode(), message);
        }

        // 转成 DTO
        private static BeauticianInfoDTO ToDto(Entity.t_cl_beautician_info entity)
        { 
            // Status "0" becomes 启用 (enabled), and every other value, null included, becomes 禁用
            // (disabled).
            return new BeauticianInfoDTO()
            {
                beautician_no=entity.beautician_no,
                beautician_name=entity.beautician_name,
                type_no=entity.type_no,
                branch_no=entity.branch_no,
                status =entity.status == "0" ? "启用" : "禁用",
                memo=entity.memo                  
            };
        }

        /// <summary>
        /// Copies each DTO field to a new entity one to one, with status taken as given.
        /// </summary>
        private static Entity.t_cl_beautician_info ToEntity(BeauticianInfoDTO dto)
        {
            return new Entity.t_cl_beautician_info()
            {
                beautician_no = dto.beautician_no,
                beautician_name = dto.beautician_name,
                type_no = dto.type_no,
                branch_no = dto.branch_no,
                status = dto.status,
                memo = dto.memo
            };
        }
    }
}
