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
	public class ClothSeasonAppService:BaseInfoAppService<ClothSeasonDTO, ClothSeasonDetailDTO, t_bd_season_code>
	{
		private ISysSettingService _sysSetSrv;
		private IOperGrantService _operGrant;
		public ClothSeasonAppService() { _sysSetSrv = new SysSettingService(); _operGrant = new OperGrantService(); }
		protected override void BeforeInsert(t_bd_season_code entity, string operId, string operName, string branchNo, string branchName)
		{
			base.BeforeInsert(entity, operId, operName, branchNo, branchName);
			// Set after the base hook, so the caller's operId and the current time replace the
			// oper_id and oper_date copied from the DTO.
			entity.oper_id = operId;
			entity.oper_date = DateTime.Now;
		}
		protected override void BeforeModify(t_bd_season_code entity, string operId, string operName, string branchNo, string branchName)
		{
			base.BeforeModify(entity, operId, operName, branchNo, branchName);
			// Each edit restamps the time and operator, replacing the DTO values.
			entity.oper_date = DateTime.Now;
			entity.oper_id = operId;
		}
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
			// Only the key is set, since deletion needs nothing else.
			t_bd_season_code entity = new t_bd_season_code
			{
				season_id = dto.season_id,
			};
			return entity;
		}
		protected override IQueryable<ClothSeasonDTO> CreateBaseEntityDTO(IQueryable<t_bd_season_code> entities)
		{
			// Inner join on oper_id, so a season whose oper_id has no row in t_sys_operator is
			// left out of lists.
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
			// Same inner join as the list query, so a season without a matching operator row
			// cannot be loaded here.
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
			// season_id is a string, so the default order is by text and not by number.
			Expression<Func<ClothSeasonDTO, object>> orderBy = t => t.season_id;
			return orderBy;
		}
		protected override bool ValidateBeforeInsert(t_bd_season_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			if (!ValidCustomberInput<t_bd_season_code>.ValidateInput(entity, ref message))
				return false;
			// Rejects an insert whose season_id already exists. This runs only after the input
			// check passes and before the base checks.
			var q = base.Repository.t_bd_season_code.Where(t => t.season_id.Equals(entity.season_id));
			if (q.Count() > 0)
			{
				message = string.Format("已存在编码[{0}]！", entity.season_id);
				return false;
			}
			return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
		}
		/// <summary>
		/// Edits skip the duplicate-code check and run only the input check and the base checks.
		/// </summary>
		protected override bool ValidateBeforeModify(t_bd_season_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			if (!ValidCustomberInput<t_bd_season_code>.ValidateInput(entity, ref message))
				return false;
			return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
		}
		protected override bool ValidateBeforeDelete(t_bd_season_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			return base.ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref message);
		}
		public List<ComboxModel> GetSeasonComboxList(bool isNeedAll = true)
		{
			List<ComboxModel> lst = new List<ComboxModel>();
			if (isNeedAll)
			{
				// The "all" entry goes first. Its id is the integer value of EConstVal.ALL as
				// text, and its name is that value's description.
				var need_id = ((int)EConstVal.ALL).ToString();
				var need_name = EConstVal.ALL.GetDescription();
				lst.Add(new ComboxModel() { id = need_id, name = need_name });
			}
			var q = this.Repository.t_bd_season_code.Select(a => a) as IQueryable<t_bd_season_code>;
			// With no seasons, the result is only the "all" entry, or empty when isNeedAll is
			// false.
			if (q == null || q.Count() <= 0) return lst;
			var q1 = q.ToList();
			q1.ForEach(delegate(t_bd_season_code p)
			{
				lst.Add(new ComboxModel() { id = p.season_id, name = p.season_name });
			});
			return lst;
		}
	}
	public class ClothSeasonDTO : BaseEntityDTO
	{
		public ClothSeasonDTO()
		{
		}
		public string season_id { get; set; }
		public string season_name { get; set; }
		public string memo { get; set; }
		public string oper_id { get; set; }
		public string oper_name { get; set; }
		[JsonConverter(typeof(EvmetorDateTimeConverter))]
		public DateTime oper_date { get; set; }
	}
	public class ClothSeasonDetailDTO : BaseEntityDTO
	{
		public ClothSeasonDetailDTO()
		{
		}
		public string season_id { get; set; }
		public string season_name { get; set; }
		public string memo { get; set; }
		public string oper_id { get; set; }
		public string oper_name { get; set; }
		[JsonConverter(typeof(EvmetorDateTimeConverter))]
		public DateTime oper_date { get; set; }
	}
}
