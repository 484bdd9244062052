using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 面料代码应用服务类
    /// </summary>
    public class ClothFabricAppService : BaseInfoAppService<ClothFabricListDTO,ClothFabricDetailDTO,t_bd_fabric_code>
    {
        #region implement methods

        /// <summary>
        /// Unlike seasons and price features, the operator and time are stamped here from operId
        /// and the clock, not taken from the DTO.
        /// </summary>
        protected override t_bd_fabric_code CreateEntity(ClothFabricDetailDTO dto, string operId)
        {
            t_bd_fabric_code entity = new t_bd_fabric_code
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
        /// Only the key is set, since the entity is used to identify the row to delete.
        /// </summary>
        protected override t_bd_fabric_code CreateEntityForDelete(ClothFabricListDTO dto)
        {
            var entity = new t_bd_fabric_code()
            {
                fabric_id = dto.fabric_id
            };
            return entity;
        }

        protected override System.Linq.Expressions.Expression<Func<ClothFabricListDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<ClothFabricListDTO, object>> expr = t => t.fabric_id;
            return expr;
        }
        #endregion
    }
}
