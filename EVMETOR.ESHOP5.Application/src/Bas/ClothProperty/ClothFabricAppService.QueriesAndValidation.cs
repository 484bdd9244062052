/*
 * Maps fabric-code records between the t_bd_fabric_code entity and its list and detail DTOs, and
 * refuses to insert a code that already exists. These methods override hooks of the generic
 * BaseInfoAppService. CreateEntity builds a record to store, the two projection methods turn
 * entity queries into DTOs with the operator's name joined in, and ValidateBeforeInsert checks for
 * a duplicate before the base checks run.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Bas.ClothProperty;
using System.Web.SessionState;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 面料编号的服务类
    /// </summary>
    public partial class ClothFabricAppService : BaseInfoAppService<ClothFabricListDTO, ClothFabricDetailDTO, t_bd_fabric_code>
    {
        /// <summary>
        /// Only id, name and memo come from the DTO. The operator is the caller's operId and
        /// oper_date is the current local time, so any operator fields in the DTO are ignored.
        /// </summary>
        protected override t_bd_fabric_code CreateEntity(ClothFabricDetailDTO dto, string operId)
        {
            var entity = new t_bd_fabric_code()
            {
                fabric_id = dto.fabric_id,
                fabric_name = dto.fabric_name,
                memo = dto.memo,
                oper_date = DateTime.Now,
                oper_id = operId
            };
            return entity;
        }

        /// <summary>
        /// Left-joins t_sys_operator on oper_id, so a fabric whose operator row is missing is still
        /// listed rather than dropped. The query is returned without running it, so callers can
        /// still filter or page it.
        /// </summary>
        protected override IQueryable<ClothFabricListDTO> CreateBaseEntityDTO(IQueryable<t_bd_fabric_code> entities)
        {
            var res = from entity in entities
                      join opername in Repository.t_sys_operator on entity.oper_id equals opername.oper_id into opernameInto
                      from opernameFrom in opernameInto.DefaultIfEmpty()
                      select new ClothFabricListDTO
                      {
                          fabric_id = entity.fabric_id,
                          fabric_name = entity.fabric_name,
                          oper_id = entity.oper_id,
                          oper_name = opernameFrom.oper_name,
                          oper_date = entity.oper_date,
                          memo = entity.memo,
                      };
            return res;
        }

        /// <summary>
        /// Uses the same left join and field mapping as CreateBaseEntityDTO, but produces detail
        /// DTOs.
        /// </summary>
        protected override IQueryable<ClothFabricDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_fabric_code> entities)
        {
            var res = from entity in entities
                      join opername in Repository.t_sys_operator on entity.oper_id equals opername.oper_id into opernameInto
                      from opernameFrom in opernameInto.DefaultIfEmpty()
                      select new ClothFabricDetailDTO
                      {
                          fabric_id = entity.fabric_id,
                          fabric_name = entity.fabric_name,
                          oper_id = entity.oper_id,
                          oper_name = opernameFrom.oper_name,
                          oper_date = entity.oper_date,
                          memo = entity.memo
                      };
            return res;
        }

        protected override bool ValidateBeforeInsert(t_bd_fabric_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // A record found under this fabric_id means the code is taken, and the insert is
            // refused with a message naming it.
            t_bd_fabric_code v_t_bd_fabric_code = Repository.t_bd_fabric_code.Find(entity.fabric_id);
            if (v_t_bd_fabric_code != null && v_t_bd_fabric_code.fabric_id == entity.fabric_id)
            {
                message = string.Format("已存在面料编号[{0}]！", entity.fabric_id);
                return false;
            }
            // Only a new code reaches the base checks, which decide the final result.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

    }
}
