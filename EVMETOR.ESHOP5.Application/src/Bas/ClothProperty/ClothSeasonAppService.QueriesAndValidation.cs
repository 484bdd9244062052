/*
 * Maps season records between DTOs and t_bd_season_code entities, and overrides the
 * BaseInfoAppService hooks for query projection, default ordering and validation. List and detail
 * queries join the operator table to fill oper_name. Inserts and modifies first pass through
 * ValidCustomberInput. Inserts are also rejected when the season_id already exists; otherwise each
 * hook defers to the base implementation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
	public partial class ClothSeasonAppService:BaseInfoAppService<ClothSeasonDTO, ClothSeasonDetailDTO, t_bd_season_code>
	{
		/// <summary>
		/// Copies the five stored season fields one-for-one from the detail DTO; oper_name lives
		/// only on the DTO and is not written to the entity.
		/// </summary>
		protected override t_bd_season_code CreateEntity(ClothSeasonDetailDTO dto, string operId)
		{
			t_bd_season_code entity = new t_bd_season_code
			{
				season_id = dto.season_id,
				season_name = dto.season_name,
				oper_id = dto.oper_id,
				oper_date = dto.oper_date,
				memo = dto.memo,
			};
			return entity;
		}
		protected override t_bd_season_code CreateEntityForDelete(ClothSeasonDTO dto)
		{
			// Only the key is set, so the entity built for deletion identifies the row by
			// season_id alone.
			t_bd_season_code entity = new t_bd_season_code
			{
				season_id = dto.season_id,
			};
			return entity;
		}
		protected override IQueryable<ClothSeasonDTO> CreateBaseEntityDTO(IQueryable<t_bd_season_code> entities)
		{
			// This is an inner join on oper_id, so a season whose oper_id matches no
			// t_sys_operator row is left out of the results entirely. oper_name comes from the
			// matched operator row.
			var dtos = entities.Join(base.Repository.t_sys_operator, e => e.oper_id, rs => rs.oper_id, (e, rs) => new ClothSeasonDTO
			{
				season_id = e.season_id,
				season_name = e.season_name,
				oper_id = e.oper_id,
				oper_name=rs.oper_name,
				oper_date = e.oper_date,
				memo = e.memo,
			});
			return dtos;
		}
		protected override IQueryable<ClothSeasonDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_season_code> entities)
		{
			// This is the same inner join as the list projection, so detail queries also omit
			// seasons without a matching operator.
			var dtos = entities.Join(base.Repository.t_sys_operator, e => e.oper_id, o => o.oper_id, (e, o) => new ClothSeasonDetailDTO
			{
				season_id = e.season_id,
				season_name = e.season_name,
				oper_name = o.oper_name,
				oper_id = e.oper_id,
				oper_date = e.oper_date,
				memo = e.memo,
			});
			return dtos;
		}
		protected override Expression<Func<ClothSeasonDTO, object>> CreateDefaultOrderByExpression()
		{
			// season_id serves as the fallback sort key for the list DTOs.
			Expression<Func<ClothSeasonDTO, object>> orderBy = t => t.season_id;
			return orderBy;
		}
		protected override bool ValidateBeforeInsert(t_bd_season_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			// The field-level input checks run first; if they fail, their message is passed back
			// through the ref parameter unchanged.
			if (!ValidCustomberInput<t_bd_season_code>.ValidateInput(entity, ref message))
				return false;
			// For example, inserting season_id "01" when a row "01" already exists stops here with
			// a message naming that id, and the base checks never run.
			var q = base.Repository.t_bd_season_code.Where(t => t.season_id.Equals(entity.season_id));
			if (q.Count() > 0)
			{
				message = string.Format("已存在编码[{0}]！", entity.season_id);
				return false;
			}
			return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
		}
		protected override bool ValidateBeforeModify(t_bd_season_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			// Unlike insert, no duplicate-key lookup is made here, only the input checks and then
			// the base rules.
			if (!ValidCustomberInput<t_bd_season_code>.ValidateInput(entity, ref message))
				return false;
			return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
		}
		protected override bool ValidateBeforeDelete(t_bd_season_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			return base.ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref message);
		}
	}
	public partial class ClothSeasonDTO : BaseEntityDTO
	{
		public ClothSeasonDTO()
		{
		}
	}
	public partial class ClothSeasonDetailDTO : BaseEntityDTO
	{
		public ClothSeasonDetailDTO()
		{
		}
	}
}
