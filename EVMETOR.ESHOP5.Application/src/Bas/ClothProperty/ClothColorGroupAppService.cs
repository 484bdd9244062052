/*
 * Serves colour groups and their colour membership on top of BaseInfoAppService. The overrides
 * tell the base class how to sort group lists and how to build the group entity for saving or
 * deleting. The public methods work directly on t_bd_color_group_detail rows, which are keyed by
 * group id and colour id. AddColor and LoadGroupDetailData read and write those rows, and
 * DeleteColor removes one of them. Each write is committed by its own SaveChanges call on the
 * shared Repository.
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
    /// ClothProperty
    /// 颜色组应用服务类
    /// </summary>
    public class ClothColorGroupAppService : BaseInfoAppService<ClothColorGroupDTO, ClothColorGroupDetailDTO, t_bd_color_group>
    {
        #region implement methods

        protected override Expression<Func<ClothColorGroupDTO, object>> CreateDefaultOrderByExpression()
        {
            // Supplies the key the base class sorts group lists by, which is the group id.
            Expression<Func<ClothColorGroupDTO, object>> expr = t => t.color_group_id;
            return expr;
        }

        protected override t_bd_color_group CreateEntity(ClothColorGroupDetailDTO dto, string operId)
        {
            // Copies only id, name and sort number from the detail DTO; colour membership rows are
            // not built here.
            t_bd_color_group entity = new t_bd_color_group
            {
                color_group_id = dto.color_group_id,
                color_group_name = dto.color_group_name,
                sort_no = dto.sort_no
            };

            return entity;
        }

        protected override t_bd_color_group CreateEntityForDelete(ClothColorGroupDTO dto)
        {
            // Only the key is filled in, and the other columns keep their defaults.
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
                // A new entity holding just the two keys stands for the membership row, so nothing
                // is read before the remove.
                t_bd_color_group_detail entity = new t_bd_color_group_detail
                {
                    color_id = colorId,
                    color_group_id = colorGroupId
                };
                this.Repository.Remove(entity);
                // When no row was affected the method returns false and leaves errMsg unchanged;
                // only a thrown exception sets errMsg.
                int rows = this.Repository.SaveChanges();
                return rows > 0;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 向颜色组加入颜色(组内已有的略过)，返回颜色组；组号取第一项的
        /// </summary>
        public ClothColorGroupDTO AddColor(IList<ClothColorGroupDetailDTO> colors)
        {
            // Null or empty input is rejected before any query runs.
            if (colors == null || colors.Count <= 0)
            {
                throw new ArgumentException("没有需要添加的颜色");
            }
            // The group id comes from the first item only, and the existence check below looks in
            // that group even if later items name another group.
            var colorGroupId = colors.First().color_group_id;
            // Colour ids are trimmed and deduplicated for the lookup; a null colour id throws
            // here.
            var keys = colors.Select(c => c.color_id.Trim()).Distinct().ToList();
            var exists = Repository.t_bd_color_group_detail.Where(e => e.color_group_id == colorGroupId && keys.Contains(e.color_id)).Select(e => e.color_id).ToList();
            // Example: colours 'A', ' B' and 'C', with B already in the group, give new rows for A
            // and C with trimmed ids. Only colours already stored are filtered out; an id repeated
            // in the input itself is not collapsed.
            var details = colors.Where(c => !exists.Contains(c.color_id.Trim()))
                .Select(c => new t_bd_color_group_detail { color_group_id = c.color_group_id, color_id = c.color_id.Trim() }).ToList();
            // When every colour is already present nothing is saved, but the group is still
            // returned.
            if (details.Count > 0)
            {
                Repository.t_bd_color_group_detail.AddRange(details);
                Repository.SaveChanges();
            }
            // Returns the group as a DTO, or null when no group with that id exists.
            return CreateBaseEntityDTO(Repository.t_bd_color_group.Where(g => g.color_group_id == colorGroupId)).FirstOrDefault();
        }

        /// <summary>
        /// 颜色组的颜色明细(按颜色编码排序)，total 为明细总数
        /// </summary>
        public List<ClothColorGroupDetailDTO> LoadGroupDetailData(string colorGroupId, int? page, int? rows, bool asc, out int total)
        {
            // The left join keeps detail rows whose colour code is missing, and their color_name
            // is then null.
            var query = from d in Repository.t_bd_color_group_detail
                        join c in Repository.t_bd_color_code on d.color_id equals c.color_id into colors
                        from c in colors.DefaultIfEmpty()
                        where d.color_group_id == colorGroupId
                        select new ClothColorGroupDetailDTO { color_group_id = d.color_group_id, color_id = d.color_id, color_name = c.color_name };
            // total counts every detail of the group before paging, so it can be larger than the
            // returned page.
            total = query.Count();
            return Page(OrderByExpression(query, t => t.color_id, asc), page, rows).ToList();
        }
        #endregion
    }
}
