using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 年份组app服务层
    /// </summary>
    public class AgeGroupAppService : BaseInfoAppService<AgeGroupDTO, AgeGroupDTO, t_bd_age_group>
    {
        protected override t_bd_age_group CreateEntity(AgeGroupDTO dto, string operId)
        {
            return new t_bd_age_group()
            {
                age_id = dto.age_id,
                age_name = dto.age_name,
                oper_id = dto.oper_id,
                oper_date = dto.oper_date,
                memo = dto.memo

            };
        }

        protected override t_bd_age_group CreateEntityForDelete(AgeGroupDTO dto)
        {
            return new t_bd_age_group()
            {
                age_id = dto.age_id
            };
        }

        protected override Expression<Func<AgeGroupDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<AgeGroupDTO, object>> expression = t => t.age_id;
            return expression;
        }

        protected override void BeforeInsert(t_bd_age_group entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_id = operId;
            entity.oper_date = DateTime.Now;
        }

        protected override void BeforeModify(t_bd_age_group entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_id = operId;
            entity.oper_date = DateTime.Now;
        }
    }
}
