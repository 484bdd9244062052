/*
 * Adapts fabric codes to BaseInfoAppService by telling it which key a delete uses and which field
 * lists sort by.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 面料代码应用服务类
    /// </summary>
    public partial class ClothFabricAppService : BaseInfoAppService<ClothFabricListDTO,ClothFabricDetailDTO,t_bd_fabric_code>
    {
        #region implement methods

        protected override t_bd_fabric_code CreateEntityForDelete(ClothFabricListDTO dto)
        {
            // Only fabric_id is set, since that key is what the delete needs.
            var entity = new t_bd_fabric_code()
            {
                fabric_id = dto.fabric_id
            };
            return entity;
        }

        protected override System.Linq.Expressions.Expression<Func<ClothFabricListDTO, object>> CreateDefaultOrderByExpression()
        {
            // Fabric lists sort by fabric code by default.
            Expression<Func<ClothFabricListDTO, object>> expr = t => t.fabric_id;
            return expr;
        }
        #endregion
    }
}
