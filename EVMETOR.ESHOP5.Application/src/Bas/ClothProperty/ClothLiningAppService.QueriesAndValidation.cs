/*
 * Maps lining-code entities to and from their DTOs and checks new ones before insert. CreateEntity
 * builds an entity from a detail DTO and stamps it with the current time and the operator id. The
 * two projection methods turn an entity query into list or detail DTOs that carry the operator's
 * name. Both return IQueryable, so the join runs only when the query is enumerated.
 * ValidateBeforeInsert rejects a duplicate id before the base checks run.
 */
using System;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    public partial class ClothLiningAppService : BaseInfoAppService<ClothLiningListDTO, ClothLiningDetailDTO, t_bd_lining_code>
    {
        /// <summary>
        /// The operator name is not stored on the entity, only operId; oper_date uses the server's
        /// local time from DateTime.Now.
        /// </summary>
        protected override t_bd_lining_code CreateEntity(ClothLiningDetailDTO dto, string operId)
        {
            var newEntity = new t_bd_lining_code() {
                lining_id = dto.lining_id,
                lining_name = dto.lining_name,
                memo = dto.memo,
                oper_date = DateTime.Now,
                oper_id = operId
            };
            return newEntity;
        }

        protected override IQueryable<ClothLiningListDTO> CreateBaseEntityDTO(IQueryable<t_bd_lining_code> entities)
        {
            // The group join followed by DefaultIfEmpty makes this a left outer join, so a lining
            // whose oper_id matches no operator is still listed, with h standing for the missing
            // operator.
            return from entity in entities
                   join opernameInto in Repository.t_sys_operator on entity.oper_id equals opernameInto.oper_id into opernameFrom
                   from h in opernameFrom.DefaultIfEmpty()
                   select new ClothLiningListDTO()
                   {
                       lining_id = entity.lining_id,
                       lining_name = entity.lining_name,
                       oper_id = entity.oper_id,
                       oper_name = h.oper_name,
                       oper_date=entity.oper_date,
                       memo=entity.memo
                   };
        }

        protected override IQueryable<ClothLiningDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_lining_code> entities)
        {
            // Uses the same join and the same fields as the list projection, so list and detail
            // rows show the same operator name.
            return from entity in entities
                   join opernameInto in Repository.t_sys_operator on entity.oper_id equals opernameInto.oper_id into opernameFrom
                   from h in opernameFrom.DefaultIfEmpty()
                   select new ClothLiningDetailDTO()
                   {
                       lining_id = entity.lining_id,
                       lining_name = entity.lining_name,
                       oper_id = entity.oper_id,
                       oper_name = h.oper_name,
                       oper_date = entity.oper_date,
                       memo = entity.memo
                   };
        }

        protected override bool ValidateBeforeInsert(t_bd_lining_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // The lining_id is passed to Find; if a row with the same id comes back, the insert is
            // refused and the message names that id.
            var checkEntity = Repository.t_bd_lining_code.Find(entity.lining_id);
            if(null!=checkEntity && checkEntity.lining_id == entity.lining_id)
            {
                message = $"已存在里料编号[{entity.lining_id}]！";
                return false;
            }

            // Only an id that is not already present reaches the base validation, and its result
            // is returned unchanged.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }
    }
}
