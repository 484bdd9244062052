/*
 * Supplies the size-code specifics for a generic base-info service: projections of t_bd_size_code
 * rows into list and detail DTOs, a default sort, a key-only entity for deletes, and validation
 * hooks. Insert checks the id through IsExistsSize and then the name before deferring to the base
 * checks. Modify checks only the name, and delete refuses any size referenced by a size-group
 * detail. A failed check returns false and passes its message back through the ref parameter.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    public partial class ClothSizeAppService :BaseInfoAppService<ClothSizeDTO, ClothSizeDetailDTO, t_bd_size_code> 
    {

        public ClothSizeAppService() { }

        /// <summary>
        /// The projection stays an unexecuted query, so anything applied to it later is translated
        /// together with it.
        /// </summary>
        protected override IQueryable<ClothSizeDTO> CreateBaseEntityDTO(IQueryable<t_bd_size_code> entities)
        {
            var viewEntites = entities.Select(e => new ClothSizeDTO
            {
                size_id = e.size_id
                , size_name = e.size_name
                , memo = e.memo
                , sort_no = e.sort_no
            });

            return viewEntites;
        }

        protected override IQueryable<ClothSizeDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_size_code> entities)
        {
            var viewEntites = entities.Select(sp => new ClothSizeDetailDTO
            {
                size_id = sp.size_id
                , size_name = sp.size_name
                , memo = sp.memo
                , sort_no = sp.sort_no
                
            });

            return viewEntites;
        }

        protected override Expression<Func<ClothSizeDTO, Object>> CreateDefaultOrderByExpression()
        {
            // Keys are listed as sort_no then size_id, so size_id separates rows that share a
            // sort_no.
            Expression<Func<ClothSizeDTO, Object>> orderByExpr = t => new { t.sort_no, t.size_id };
            return orderByExpr;
        }

        protected override t_bd_size_code CreateEntityForDelete(ClothSizeDTO dto)
        {
            // Only the key is filled in, so the entity identifies the row and carries no other
            // values.
            var entity = new t_bd_size_code
            {
                size_id = dto.size_id,
            };
            return entity;
        }

        protected override bool ValidateBeforeInsert(t_bd_size_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // The id is checked first, so if both the id and the name are duplicated, only the id
            // message is reported.
            if (this.IsExistsSize(entity.size_id))
            {
                message = string.Format("已经存在尺码[{0}]，请核实！", entity.size_id);
                return false;
            }
            if (this.IsExistsSizeName(entity))
            {
                message = string.Format("已经存在尺码名称[{0}]，请核实！", entity.size_name);
                return false;
            }
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        protected override bool ValidateBeforeModify(t_bd_size_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // No id check is done here because the row already exists, and the name check skips
            // this row's own id, so keeping the same name passes.
            if (this.IsExistsSizeName(entity))
            {
                message = string.Format("已存在尺码名称[{0}]！", entity.size_name);
                return false;
            }
            return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
        }

        protected override bool ValidateBeforeDelete(t_bd_size_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            //是否被尺码组使用
            var query = this.Repository.t_bd_size_group_detail
                    .Where(d => d.size_id == entity.size_id);
            // Count and FirstOrDefault run as two separate queries, and the message names only the
            // first referencing group.
            if (query.Count() > 0)
            {
                message = string.Format("尺码已在尺码组：[{0}]中使用，不能删除！", query.FirstOrDefault().size_group_id);
                return false;
            }
            // Returns true without calling the base delete validation.
            return true;
        }

        private bool IsExistsSizeName(t_bd_size_code entity)
        {
            // With a blank id, stored names are compared untrimmed against the trimmed input.
            // Otherwise both sides are trimmed, and rows whose trimmed id matches are excluded, so
            // id "S1 " still excludes stored "S1".
            if (string.IsNullOrWhiteSpace(entity.size_id))
            {
                var query = this.Repository.t_bd_size_code.Where(t => t.size_name.Equals(entity.size_name.Trim(), StringComparison.CurrentCultureIgnoreCase));
                return query.Count() > 0;
            }
            else
            {
                var query = this.Repository.t_bd_size_code.Where(t => t.size_name.Trim().Equals(entity.size_name.Trim(), StringComparison.CurrentCultureIgnoreCase) && t.size_id.Trim() != entity.size_id.Trim());
                return query.Count() > 0;
            }
        }

        /// <summary>
        /// Matches the stored id untrimmed against the trimmed argument and returns null when no
        /// row matches.
        /// </summary>
        private ClothSizeDTO GetBranchBysizeId(string sizeId)
        {

            var branch=this.Repository.t_bd_size_code.Where(s => s.size_id.Equals(sizeId.Trim()));
            var viewEntityBranch = branch.Select(s => new ClothSizeDTO
            {
                size_id = s.size_id
                , size_name = s.size_name
                , memo = s.memo
                , sort_no=s.sort_no
            });
            return viewEntityBranch.FirstOrDefault();
        }


    }
}
