/*
 * Adapts size codes to BaseInfoAppService. It adds a lookup by id, the mapping from detail DTO to
 * entity, and a case-insensitive existence check on size ids.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// Cloth Property
    /// 规格应用服务类
    /// </summary>
    public partial class ClothSizeAppService : BaseInfoAppService<ClothSizeDTO, ClothSizeDetailDTO, t_bd_size_code>
    {
        /// <summary>
        /// 按尺码编码取尺码，不存在时返回 null
        /// </summary>
        public ClothSizeDetailDTO QueryById(string id)
        {
            // This is an exact match on size_id, unlike IsExistsSize, which trims and ignores
            // case.
            return QueryEntity(new List<Expression<Func<t_bd_size_code, bool>>> { e => e.size_id == id });
        }

        #region implement methods
        protected override t_bd_size_code CreateEntity(ClothSizeDetailDTO dto, string operId)
        {
            // All four editable fields are copied as given, with no trimming.
            t_bd_size_code entity = new t_bd_size_code
            {
                size_id = dto.size_id,
                size_name = dto.size_name,
                memo = dto.memo,
                sort_no = dto.sort_no
            };

            return entity;
        }


        private bool IsExistsSize(string sizeId)
        {
            // Both sides are trimmed and compared ignoring case, so ' s01' matches 'S01'; a null
            // sizeId throws.
            var query = this.Repository.t_bd_size_code.Where(t => t.size_id.Trim().Equals(sizeId.Trim(), StringComparison.CurrentCultureIgnoreCase));
            return query.Count() > 0;
        }

        #endregion
    }
}
