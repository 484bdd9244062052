/*
 * Maps size group rows to and from their list and detail DTOs, and guards inserts and deletes for
 * the shared base service. Inserts are refused when the group id already exists, and deletes are
 * refused while any detail row still points at the group. AddSize adds size detail rows to a
 * group, skipping sizes the group already holds, and returns the group's summary.
 * LoadGroupDetailData lists one group's sizes with their names, sorted and paged, along with the
 * full count.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 衣服花色组
    /// </summary>
    public partial class ClothSizeGroupAppService : BaseInfoAppService<ClothSizeGroupDTO, ClothSizeGroupDetailDTO, EVMETOR.ESHOP5.Entity.t_bd_size_group>
    {
        /// <summary>
        /// Builds the list projection on the IQueryable, so the mapping runs inside the query
        /// rather than on loaded entities.
        /// </summary>
        protected override IQueryable<ClothSizeGroupDTO> CreateBaseEntityDTO(IQueryable<EVMETOR.ESHOP5.Entity.t_bd_size_group> entities)
        {
            return entities.Select(e => new ClothSizeGroupDTO()
            {
                 size_group_id = e.size_group_id,
                  size_group_name = e.size_group_name,
                    sort_no = e.sort_no
            });
        }

        /// <summary>
        /// The detail DTO gets the same three fields as the list DTO.
        /// </summary>
        protected override IQueryable<ClothSizeGroupDetailDTO> CreateBaseDetailEntityDTO(IQueryable<EVMETOR.ESHOP5.Entity.t_bd_size_group> entities)
        {
            return entities.Select(e => new ClothSizeGroupDetailDTO()
            {
                size_group_id = e.size_group_id,
                size_group_name = e.size_group_name,
                sort_no = e.sort_no
            });
        }
        

        /// <summary>
        /// Only id, name and sort number are copied, and operId is not used.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_bd_size_group CreateEntity(ClothSizeGroupDetailDTO dto, string operId)
        {
            return new EVMETOR.ESHOP5.Entity.t_bd_size_group()
            {
                   size_group_id =  dto.size_group_id,
                    size_group_name = dto.size_group_name,
                     sort_no = dto.sort_no
            };
        }

        /// <summary>
        /// Only the key is set, since that is all the delete needs.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_bd_size_group CreateEntityForDelete(ClothSizeGroupDTO dto)
        {
            return new EVMETOR.ESHOP5.Entity.t_bd_size_group()
            {
                  size_group_id = dto.size_group_id
            };
        }

        protected override bool ValidateBeforeInsert(EVMETOR.ESHOP5.Entity.t_bd_size_group entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // The stored id is matched against the trimmed incoming id, so " S1 " is checked as
            // "S1".
            var exists = Repository.t_bd_size_group.Where(t => t.size_group_id.Equals(entity.size_group_id.Trim()));
            var rt = exists.Count() > 0;
            if (rt)
            {
                message = string.Format("已存在花色组[{0}]！", entity.size_group_id.Trim());
                return false;
            }
            // The base checks run only after the duplicate check passes.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        protected override bool ValidateBeforeDelete(EVMETOR.ESHOP5.Entity.t_bd_size_group entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // A single detail row that references the group is enough to block the delete.
            var exists = Repository.t_bd_size_group_detail.Where(t => t.size_group_id.Equals(entity.size_group_id.Trim()));
            var rt = exists.Count() > 0;
            if (rt)
            {
                message = string.Format("花色组[{0}]下存在花色信息，不能刪除！", entity.size_group_id.Trim());
                return false;
            }
            return base.ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// Every detail is treated as belonging to the first item's size_group_id. An empty or null
        /// list throws before the database is touched.
        /// </summary>
        public ClothSizeGroupDTO  AddSize(IList<ClothSizeGroupDetailDTO> colors)
        {
            if (colors == null || colors.Count <= 0)
            {
                throw new ArgumentException("没有需要添加的花色"); 
            }
            // The keys are trimmed and de-duplicated only for the existence lookup.
            var keys = colors.Select(c => c.size_id.Trim()).Distinct();
            var sizeGroupId = colors.FirstOrDefault().size_group_id;
            var exitsQ = Repository.t_bd_size_group_detail.Where(e => e.size_group_id == sizeGroupId && keys.Contains(e.size_id)).Select(e => e.size_id);
            try
            {
                // The existing ids are loaded into an array, so the filter on the next line runs
                // in memory.
                var exists = exitsQ.ToArray();
                // For example, with input sizes A, B and C where A is already in the group, only B
                // and C go on to be inserted.
                colors = colors.Where(c =>  !exists.Contains(c.size_id)).ToList();

                // When every size already exists, nothing is saved. The current group is returned,
                // or null if the group row is missing.
                if (colors.Count <= 0)
                {
                     return Repository.t_bd_size_group.Where(g => g.size_group_id.Equals(sizeGroupId)).Select(c => new ClothSizeGroupDTO()
                     {
                          size_group_id = c.size_group_id,
                           size_group_name = c.size_group_name,
                            sort_no = c.sort_no
                     }).FirstOrDefault();
                }

                var details = colors.Select(c => new EVMETOR.ESHOP5.Entity.t_bd_size_group_detail()
                {
                     size_id = c.size_id,
                      size_group_id = c.size_group_id,
                       sort_no = c.sort_no ?? 0
                }).ToList();

                this.Repository.t_bd_size_group_detail.AddRange(details);
                // Changes are saved before the group is re-queried for the return value.
                this.Repository.SaveChanges();

                return Repository.t_bd_size_group.Where(g => g.size_group_id.Equals(sizeGroupId)).Select(c => new ClothSizeGroupDTO()
                {
                    size_group_id = c.size_group_id,
                    size_group_name = c.size_group_name,
                    sort_no = c.sort_no??0
                }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                // The exception is logged here and then rethrown to the caller.
                Logger.Error(ex);
                throw ex;
            }
         
        }

        /// <summary>
        /// 尺码组的尺码明细(按组内序号排序)，total 为明细总数
        /// </summary>
        public List<ClothSizeGroupDetailDTO> LoadGroupDetailData(string sizeGroupId, int? page, int? rows, bool asc, out int total)
        {
            // The left join keeps detail rows that have no matching size code, and their size_name
            // comes back as null.
            var query = from d in Repository.t_bd_size_group_detail
                        join s in Repository.t_bd_size_code on d.size_id equals s.size_id into sizes
                        from s in sizes.DefaultIfEmpty()
                        where d.size_group_id == sizeGroupId
                        select new ClothSizeGroupDetailDTO { size_group_id = d.size_group_id, size_id = d.size_id, size_name = s.size_name, sort_no = d.sort_no };
            // The total is counted before paging, so it covers all of the group's details.
            total = query.Count();
            // Rows are ordered by sort_no in the direction set by asc, then paged with page and
            // rows.
            return Page(OrderByExpression(query, t => t.sort_no, asc), page, rows).ToList();
        }

    }
}
