/*
 * Gives the generic base-information service the lining-code overrides: a key-only entity for
 * deletion and a default list order by lining_id.
 */
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 吊牌厚度app服务层
    /// </summary>
    public partial class ClothLiningAppService : BaseInfoAppService<ClothLiningListDTO, ClothLiningDetailDTO, t_bd_lining_code>
    {

        /// <summary>
        /// Only lining_id is filled in; the other fields keep their defaults.
        /// </summary>
        protected override t_bd_lining_code CreateEntityForDelete(ClothLiningListDTO dto)
        {
            t_bd_lining_code entity = new t_bd_lining_code()
            {
                lining_id = dto.lining_id
            };
            return entity;
        }

        /// <summary>
        /// Default sort key for the list DTOs is lining_id.
        /// </summary>
        protected override Expression<Func<ClothLiningListDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<ClothLiningListDTO, object>> expression = t => t.lining_id;
            return expression;
        }
    }
}
