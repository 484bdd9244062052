/*
 * Supplies the entity builders the generic base-information service uses for age group records: a
 * full entity for saving and a key-only entity for deleting.
 */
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
    public partial class AgeGroupAppService : BaseInfoAppService<AgeGroupDTO, AgeGroupDTO, t_bd_age_group>
    {
        /// <summary>
        /// Copies every DTO field, including oper_id and oper_date exactly as the DTO carries them.
        /// </summary>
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

        /// <summary>
        /// Only the key age_id is filled in; the other fields stay at their defaults.
        /// </summary>
        protected override t_bd_age_group CreateEntityForDelete(AgeGroupDTO dto)
        {
            return new t_bd_age_group()
            {
                age_id = dto.age_id
            };
        }

    }
}
