/*
 * Supplies the generic base-information service with color code entity builders and adds lookups
 * by code. QueryById hands a single equality filter to the base QueryEntity. IsExistsColor checks
 * for a matching code, ignoring case and spaces around the argument.
 */
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 颜色代码app服务层
    /// </summary>
    public partial class ClothColorAppService : BaseInfoAppService<ClothColorDTO, ClothColorDetailDTO, t_bd_color_code>
    {
        public ClothColorAppService()
        { 
        }

        /// <summary>
        /// 按花色编码取花色，不存在时返回 null
        /// </summary>
        public ClothColorDetailDTO QueryById(string id)
        {
            // One predicate with exact color_id equality; unlike IsExistsColor, no trimming or
            // case folding is done here.
            return QueryEntity(new List<Expression<Func<t_bd_color_code, bool>>> { e => e.color_id == id });
        }

        /// <summary>
        /// Only code, name and memo are copied; no operator or date fields are set here.
        /// </summary>
        protected override t_bd_color_code CreateEntity(ClothColorDetailDTO dto, string operId)
        {
            var entity = new t_bd_color_code()
            { 
                color_id = dto.color_id,
                color_name = dto.color_name,
                memo = dto.memo
            };
            return entity;
        }

        /// <summary>
        /// Only color_id is copied from the list DTO; the other fields keep their defaults.
        /// </summary>
        protected override t_bd_color_code CreateEntityForDelete(ClothColorDTO dto)
        {
            var entity = new t_bd_color_code()
            {
                color_id = dto.color_id
            };
            return entity;
        }

        /// <summary>判断是有重复的颜色编码
        /// 
        /// </summary>
        /// <param name="colorID">颜色编码</param>
        /// <returns>true 存在 false 不存在</returns>
        private bool IsExistsColor(string colorID)
        {
            // Trims the argument before comparing, so " R01 " is matched as "R01" ignoring case; a
            // null colorID throws on Trim.
            var color = Repository.t_bd_color_code.Where(t => t.color_id.Equals(colorID.Trim(), StringComparison.CurrentCultureIgnoreCase));
            return color.Count() > 0;
        }
    }
}
