/*
 * Supplies the colour-code specifics for the generic base-info service: DTO projections, the
 * default sort, and validation before insert, modify and delete. Both projections copy the same
 * three fields with no join, so every entity passed in yields a DTO. Insert is refused if the
 * colour id or colour name already exists. Modify is refused only if another row has the same
 * name. Delete is refused while any colour-group detail row still uses the colour. Name
 * comparisons go through IsExistsColorName, which trims both sides and ignores case.
 */
using System;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 花色应用逻辑服务
    /// </summary>
    /// <remarks>
    /// 包括业务实体到业务传输对象的转换，校验
    /// </remarks>
    public partial class ClothColorAppService : BaseInfoAppService<ClothColorDTO, ClothColorDetailDTO, t_bd_color_code>
    {
        /// <summary>
        /// 创建字典业务传输对象
        /// PS：重写此方法时，首先调用基类方法
        /// </summary>
        /// <param name="entities">字典实体集合</param>
        /// <returns>字典业务传输对象集合</returns>
        protected override IQueryable<ClothColorDTO> CreateBaseEntityDTO(IQueryable<t_bd_color_code> entities)
        {
            // No join here, so no row is filtered out; the query is returned unexecuted for the
            // caller to compose further.
            var query = from e in entities
                        select new ClothColorDTO
                        {
                            color_id = e.color_id,
                            color_name = e.color_name,
                            memo = e.memo
                        };
            return query;
        }
        /// <summary>
        /// 创建字典业务传输对象
        /// PS：重写此方法时，首先调用基类方法
        /// </summary>
        /// <param name="entities">字典实体集合</param>
        /// <returns>字典业务传输对象集合</returns>
        protected override IQueryable<ClothColorDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_color_code> entities)
        {
            var query = from e in entities
                        select new ClothColorDetailDTO
                        {
                            color_id = e.color_id,
                            color_name = e.color_name,
                            memo = e.memo
                        };
            return query;
        }
        /// <summary>
        /// 返回按指定的序列表达式
        /// </summary>
        /// <returns></returns>
        protected override Expression<Func<ClothColorDTO, object>> CreateDefaultOrderByExpression()
        {
            // The default sort key is the colour code color_id.
            Expression<Func<ClothColorDTO, object>> expression = t => t.color_id;
            return expression;
        }

        protected override bool ValidateBeforeInsert(t_bd_color_code entity,
            string operId, string operName, string branchNo, string branchName, ref string message)
        {

            // The id is checked before the name, so when both clash the message reports the id.
            if (IsExistsColor(entity.color_id))
            {
                message = string.Format("已存在花色[{0}]！", entity.color_id);
                return false;
            }

            // Called without an id, so the helper takes its insert branch and matches the name
            // against every row.
            if (IsExistsColorName(entity.color_name))
            {
                message = string.Format("已存在花色名称[{0}]！", entity.color_name);
                return false;
            }

            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }
        protected override bool ValidateBeforeDelete(t_bd_color_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Any colour-group detail row that references this colour blocks deletion. The message
            // quotes the group of the first match, and with no ordering this is whichever row the
            // database returns first.
            var query = this.Repository.t_bd_color_group_detail.Where(d => d.color_id == entity.color_id);
            if (query.Count() > 0)
            {
                message = string.Format("花色已在花色组：[{0}]中使用，不能删除！", query.FirstOrDefault().color_group_id);
                return false;
            }
            // On success this returns true directly; the base ValidateBeforeDelete is not
            // consulted.
            return true;
        }

        protected override bool ValidateBeforeModify(t_bd_color_code entity,
            string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Passing the entity's own id makes the helper exclude that row, so saving a colour
            // under its unchanged name is allowed.
            if (IsExistsColorName(entity.color_name, entity.color_id))
            {
                message = string.Format("已存在花色名称[{0}]！", entity.color_name);
                return false;
            }

            return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
        }


        /// <summary>
        /// Reports whether a colour other than color_id already uses colorName, comparing trimmed
        /// values case-insensitively; a null or empty color_id excludes no row. Example: with a row
        /// (C01, "Red "), checking " red" with no id returns true, while checking it with id C01
        /// returns false.
        /// </summary>
        bool IsExistsColorName(string colorName, string color_id = "")
        {
            if (string.IsNullOrEmpty(color_id)) //验证添加
            {
                var query = from t in this.Repository.t_bd_color_code
                            where t.color_name.Trim().Equals(colorName.Trim(), StringComparison.CurrentCultureIgnoreCase)
                            select t.color_id;
                return query.Count() > 0;
            }
            else //验证修改
            {
                var query = from t in this.Repository.t_bd_color_code
                            where t.color_name.Trim().Equals(colorName.Trim(), StringComparison.CurrentCultureIgnoreCase) &&
                            t.color_id != color_id.Trim()
                            select t.color_id;
                return query.Count() > 0;
            }
        }
    }
}
