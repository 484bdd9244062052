using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// ClothProperty
    /// 颜色组应用服务类
    /// </summary>
    public class ClothColorGroupAppService : BaseInfoAppService<ClothColorGroupDTO, ClothColorGroupDetailDTO, t_bd_color_group>
    {
        #region implement methods

        /// <summary>
        /// Lists default to color_group_id order when the caller gives no sort.
        /// </summary>
        protected override Expression<Func<ClothColorGroupDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<ClothColorGroupDTO, object>> expr = t => t.color_group_id;
            return expr;
        }

        /// <summary>
        /// Copies only id, name and sort order; operId is not stored on this entity.
        /// </summary>
        protected override t_bd_color_group CreateEntity(ClothColorGroupDetailDTO dto, string operId)
        {
            t_bd_color_group entity = new t_bd_color_group
            {
                color_group_id = dto.color_group_id,
                color_group_name = dto.color_group_name,
                sort_no = dto.sort_no
            };

            return entity;
        }

        /// <summary>
        /// Only the key is set, since the entity is used to identify the row to delete.
        /// </summary>
        protected override t_bd_color_group CreateEntityForDelete(ClothColorGroupDTO dto)
        {
            t_bd_color_group entity = new t_bd_color_group
            {
                color_group_id = dto.color_group_id
            };

            return entity;
        }

        /// <summary>
        /// 移除一个货品的颜色
        /// </summary>
        /// <param name="colorId"></param>
        /// <param name="colorGroupId"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public bool DeleteColor(string colorId, string colorGroupId, ref string errMsg)
        {
            try
            {
                t_bd_color_group_detail entity = new t_bd_color_group_detail
                {
                    color_id = colorId,
                    color_group_id = colorGroupId
                };
                // The detail row is removed by its composite key (color_id, color_group_id)
                // without loading it first.
                this.Repository.Remove(entity);
                int rows = this.Repository.SaveChanges();
                // False when no row matched; any exception is returned as false with its message
                // in errMsg.
                return rows > 0;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }
        #endregion
    }
}
