/*
 * Saves and reads VIP birthday plans, which are stored as a master row plus detail rows and branch
 * rows that share the master's plan number. Insert and Modify build all three kinds of entity from
 * the DTO first. They then run the before-hooks, validation, persistence and after-hooks inside
 * one database transaction, and finally rebuild the DTO from what was saved through
 * DealReturnDtoAfterSave. The query methods filter masters by text, VIP type, branch and approval
 * state, and page them. The detail readers resolve each code to a display name by joining the
 * brand, class or item table, picked by the plan type of the first detail row.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Message = EVMETOR.ESHOP5.Common.Message;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VBAppService: BaseDataAppService<VBMasterDTO, t_vip_birthday_plan_master>
    {

        /// <summary>
        /// Creates the sheet-number service that CreateNewMaster uses to issue new plan numbers.
        /// </summary>
        public VBAppService()
        {
            _sheetNoSrv = new Domain.Common.Implement.SheetNoService();
            _vbValidator = new VBValidator();
        }

        /// <summary>
        /// Projects detail rows inside the query itself and leaves CodeName empty; GetDetailDTO
        /// further down is the variant that looks up names.
        /// </summary>
        protected List<VBDetailDTO> GetDetailDto(IQueryable<t_vip_birthday_plan_detail> details)
        {
            return details.Select(u => new VBDetailDTO
            {
                CodeNo = u.code_no,
                PlanNo = u.plan_no,
                PlanType = u.plan_type,
            }).ToList();
        }

        /// <summary>
        /// Returns the stored branch numbers for the plan in whatever order the database gives
        /// them, or an empty list when the plan has none.
        /// </summary>
        public List<string> QueryBranchList(string planNo)
        {
            return Repository.t_vip_birthday_plan_branch
                .Where( u => u.plan_no == planNo)
                .Select(u => u.branch_no)
                .ToList();
        }

        /// <summary>
        /// 方案列表：查询文本匹配方案号或名称（同 QuerySheetNoList），方案号大的在前，
        /// 每行同 QueryEntity 的方案头（操作员、审批员、终止员与会员类型名称）
        /// </summary>
        protected override IQueryable<VBMasterDTO> CreateEntityDTO(IQueryable<t_vip_birthday_plan_master> entities, string query)
        {
            // A null or empty query leaves every plan in the list.
            if (!string.IsNullOrEmpty(query))
            {
                entities = entities.Where(m => m.plan_no.Contains(query) || m.plan_name.Contains(query));
            }
            // Sorting and filtering run in the database; ToList then runs the query, so
            // GetMasterDto maps rows in memory and the returned IQueryable wraps a list, not a
            // database query.
            return entities.OrderByDescending(m => m.plan_no).ToList().Select(GetMasterDto).ToList().AsQueryable();
        }

        protected override System.Linq.Expressions.Expression<Func<VBMasterDTO, object>> CreateDefaultOrderByExpression()
        {
            // Returns null, so no default order expression is supplied; the descending plan-number
            // order comes from CreateEntityDTO.
            return default(System.Linq.Expressions.Expression<Func<VBMasterDTO, object>>);
        }

        public override VBMasterDTO Insert(VBMasterDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                // The master, details and branches are built before the transaction so every child
                // row carries the newly issued plan number; a null details list makes Select
                // throw, which the catch below turns into an error.
                var entity = CreateNewMaster(data, operId, branchNo);
                var details = data.details.Select(d => CreateDetail(entity.plan_no, d)).ToList();
                var branches = CreateBranches(data, entity.plan_no);

                using (var trans = Repository.Database.BeginTransaction())
                {
                    // These checks sit inside the try, so a missing operator or branch becomes an
                    // error message with a null return, while a null data argument is thrown to
                    // the caller.
                    if (String.IsNullOrEmpty(operId))
                        throw new ArgumentNullException("operId");
                    if (String.IsNullOrEmpty(branchNo))
                        throw new ArgumentNullException("branchNo");

                    BeforeInsert(entity, operId, operName, branchNo, branchName);
                    // On a validation failure the validator fills error, and the explicit rollback
                    // ensures nothing from the hooks is kept.
                    if (!ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return null;
                    }

                    // Returning here leaves the using block without Commit, so the transaction is
                    // disposed uncommitted and rolled back.
                    if (!SaveNewEntity(entity, details, branches, operId, branchNo, ref error))
                        return null;

                    AfterInsert(entity, operId, operName, branchNo, branchName);
                    trans.Commit();
                }

                // Runs only after commit and replaces the caller's DTO with one rebuilt from the
                // saved entities, including the generated plan number.
                DealReturnDtoAfterSave(ref data, entity, branches, details);

                return data;
            }
            catch (Exception ex)
            {
                // Every exception, from building, validation, saving or the argument checks, is
                // reported through error, with null as the result.
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the response DTO from saved entities; branch numbers that have no row in the
        /// branch info table are dropped from BranchNoList, and CodeName is not filled on the
        /// details.
        /// </summary>
        protected void DealReturnDtoAfterSave(ref VBMasterDTO dto,
            t_vip_birthday_plan_master entity, List<t_vip_birthday_plan_branch> branches, List<t_vip_birthday_plan_detail> details)
        {
            dto = GetMasterDto(entity);

            var branchNos = branches.Select(u => u.branch_no).ToList();
            // Contains on the in-memory list of branch numbers becomes an IN filter in the
            // database query.
            var branchInfoList = Repository.t_bd_branch_info.Where(u => branchNos.Contains(u.branch_no))
                .Select(u => new VBMasterDTO.BranchInfo
                {
                    BranchNo = u.branch_no,
                    BranchName = u.branch_name,
                })
                .ToList();
            dto.BranchNoList = branchInfoList;
            dto.details = details.Select(u => new VBDetailDTO
            {
                PlanType = u.plan_type,
                PlanNo = u.plan_no,
                CodeNo = u.code_no,
            }).ToList();
        }

        protected t_vip_birthday_plan_master CreateNewMaster(VBMasterDTO dto, string operId, string branchNo)
        {
            // The plan number is issued with the "VB" prefix and the operator's branch number;
            // oper_date takes the server's local time and approve_flag is left unset.
            var master = new t_vip_birthday_plan_master()
            {
                plan_no = _sheetNoSrv.GetSheetNo("VB", branchNo),
                plan_name = dto.PlanName,
                plan_memo = dto.PlanMemo,
                begin_date = dto.BeginDate,
                end_date = dto.EndDate,
                weeks = dto.Weeks,
                oper_man = operId,
                oper_date = DateTime.Now,
                vip_type = dto.VipType,
                plan_type = dto.PlanType,
                discount_value = dto.DiscountValue,
                max_num = dto.MaxNum,
                day_type = dto.DayType
            };

            return master;
        }

        public override VBMasterDTO Modify(VBMasterDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                // Unlike Insert, the operator and branch arguments are not checked before saving.
                var entity = CreateUpdateEntity(data, operId, branchNo);
                var detailList = data.details.Select(d => CreateDetail(entity.plan_no, d)).ToList();
                var branches = CreateBranches(data, entity.plan_no);

                using (var trans = Repository.Database.BeginTransaction())
                {
                    BeforeModify(entity, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return null;
                    }

                    // The return value is ignored; SaveUpdate returns true on every path that does
                    // not throw, and a throw reaches the catch with the transaction still
                    // uncommitted.
                    SaveUpdate(entity, branches, detailList, operId, branchNo, ref error);

                    AfterModify(entity, operId, operName, branchNo, branchName);

                    trans.Commit();
                }

                DealReturnDtoAfterSave(ref data, entity, branches, detailList);

                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Replaces the plan's details and branches wholesale, then updates the master; each Save
        /// runs inside the caller's transaction, so a later failure undoes the earlier ones.
        /// </summary>
        protected bool SaveUpdate(t_vip_birthday_plan_master master,
            List<t_vip_birthday_plan_branch> branches,
            List<t_vip_birthday_plan_detail> details,
            string operId, string branchNo, ref string err)
        {
            // Existing detail rows are read untracked, removed and replaced by the new list, so
            // details dropped from the DTO disappear.
            var originalDetails = Repository.t_vip_birthday_plan_detail
                .Where(u => u.plan_no == master.plan_no).AsNoTracking().ToList();
            Repository.Remove(originalDetails);
            Repository.Add(details);
            Repository.Save();

            var originalBranches = Repository.t_vip_birthday_plan_branch
                .Where(u => u.plan_no == master.plan_no).AsNoTracking().ToList();

            Repository.Remove(originalBranches);
            Repository.Add(branches);
            Repository.Save();


            // The master is written last, after its children have been replaced.
            Repository.Update(master);
            Repository.Save();

            return true;
        }

        public List<VBOrderDTO> GetOrders(List<Expression<Func<t_vip_birthday_plan_master, bool>>> wheres,
            int? pageIndex, int? pageSize, Expression<Func<VBOrderDTO, object>> orderBy, bool asc,
                out int total)
        {
            // A null pageIndex or pageSize passes these checks because lifted comparisons with
            // null are false.
            if (pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", String.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", String.Format(Message.ArgOutOfRange, ">0"));

            var list = new List<VBOrderDTO>();

            // Repository.Query applies the filters and paging keyed on oper_date and reports the
            // unpaged count through total.
            var query = Repository.Query<t_vip_birthday_plan_master, DateTime?>(wheres, e => e.oper_date, false, pageIndex, pageSize, out total);

            // GetOrderDTO materializes the page, so a caller's orderBy sorts only the rows already
            // in this page, in memory.
            var dtoQuery = GetOrderDTO(query);
            if (orderBy != null)
            {
                dtoQuery = asc ? dtoQuery.OrderBy(orderBy) : dtoQuery.OrderByDescending(orderBy);
            }

            var dtos = dtoQuery.ToList();
            if (dtos.Count > 0)
                list.AddRange(dtos);

            return list;
        }

        /// <summary>
        /// 按方案号取生日方案，不存在时返回 null
        /// </summary>
        public VBMasterDTO QueryEntity(string planNo)
        {
            // Find looks the master up by its key value.
            t_vip_birthday_plan_master master = Repository.t_vip_birthday_plan_master.Find(planNo);
            return master == null ? null : GetMasterDto(master);
        }

        /// <summary>
        /// 选择生日方案：按会员类型、适用门店、方案号或名称过滤；不含全部状态时只取未审核的方案
        /// </summary>
        public List<object> QuerySheetNoList(string vipType, string currentBranchNo, string branchNo, string query, int? pageIndex, int? pageSize,
            out int total, bool allStatus)
        {
            IQueryable<t_vip_birthday_plan_master> masters = Repository.t_vip_birthday_plan_master;
            if (!string.IsNullOrEmpty(vipType))
            {
                masters = masters.Where(m => m.vip_type == vipType);
            }
            if (!string.IsNullOrEmpty(branchNo))
            {
                // Keeps only plans with a branch row for the requested branch, expressed as an
                // EXISTS subquery.
                masters = masters.Where(m => Repository.t_vip_birthday_plan_branch.Any(b => b.plan_no == m.plan_no && b.branch_no == branchNo));
            }
            if (!string.IsNullOrEmpty(query))
            {
                masters = masters.Where(m => m.plan_no.Contains(query) || m.plan_name.Contains(query));
            }
            if (!allStatus)
            {
                // Plans without an approval flag count as unapproved, so they are kept along with
                // every flag other than Approved and Stopped.
                masters = masters.Where(m => m.approve_flag == null || (m.approve_flag != ApprovalStatus.Approved && m.approve_flag != ApprovalStatus.Stopped));
            }
            // The total is counted before paging, so it reflects every matching plan.
            total = masters.Count();
            IQueryable<t_vip_birthday_plan_master> ordered = masters.OrderByDescending(m => m.plan_no);
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Pages here are 1-based: pageIndex 2 with pageSize 10 skips 10 rows and takes the
                // next 10; without both values every match is returned.
                ordered = ordered.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            // Only five columns are selected; the anonymous rows are cast to object so the list
            // type can be named in the signature.
            return ordered.Select(m => new { plan_no = m.plan_no, plan_name = m.plan_name, vip_type = m.vip_type, begin_date = m.begin_date, end_date = m.end_date })
                .ToList().Cast<object>().ToList();
        }

        /// <summary>
        /// 方案主表转换为列表行
        /// </summary>
        private IQueryable<VBOrderDTO> GetOrderDTO(IQueryable<t_vip_birthday_plan_master> masters)
        {
            // Materializes the masters first so the mapping runs in memory; a missing oper_date
            // becomes DateTime.MinValue, and the two flags are derived from approve_flag.
            return masters.ToList().Select(u => new VBOrderDTO
            {
                PlanNo = u.plan_no,
                PlanName = u.plan_name,
                PlanMemo = u.plan_memo,
                BeginDate = u.begin_date,
                EndDate = u.end_date,
                Weeks = u.weeks,
                VipType = u.vip_type,
                OperDate = u.oper_date ?? DateTime.MinValue,
                OperMan = u.oper_man,
                ConfirmDate = u.confirm_date,
                ConfirmMan = u.confirm_man,
                StopDate = u.stop_date,
                StopMan = u.stop_man,
                PlanTypeName = u.plan_type.ToString(),
                DayTypeName = u.day_type.ToString(),
                DiscountValue = u.discount_value,
                MaxNum = u.max_num,
                IsApproved = u.approve_flag == ApprovalStatus.Approved,
                IsStopped = u.approve_flag == ApprovalStatus.Stopped
            }).AsQueryable();
        }

        public List<VBDetailDTO> GetDetails(string planNo, string branchNo, int? pageIndex, int? pageSize,
            out int total)
        {
            // planNo is required because details are only ever read for a single plan.
            if (String.IsNullOrEmpty(planNo))
                throw new ArgumentNullException("planNo");

            if (pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", String.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", String.Format(Message.ArgOutOfRange, ">0"));


            var list = new List<VBDetailDTO>();
            
            // The detail query comes back unexecuted together with the total, and GetDetailDTO
            // runs it.
            var query = GetInnerDetails(planNo, pageIndex, pageSize, out total);

            var dtos = GetDetailDTO(query);
            if (dtos != null && dtos.Any())
                list.AddRange(dtos);

            return list;
        }

        protected IQueryable<t_vip_birthday_plan_detail> GetInnerDetails(string planNo, int? pageIndex, int? pageSize,
            out int total)
        {
            var conditions = new List<Expression<Func<t_vip_birthday_plan_detail, bool>>>();
            // Filters on the plan number; the lambda captures planNo, and the captured value is
            // passed as a query parameter.
            conditions.Add(d => d.plan_no == planNo);

            var query = Repository.Query<t_vip_birthday_plan_detail, object>(conditions,
                null, true, pageIndex, pageSize, out total);

            return query;
        }

        /// <summary>
        /// The first row's plan_type decides the lookup table for the whole page, so rows of one
        /// plan are expected to share a type; an unrecognized type returns an empty list even when
        /// rows exist.
        /// </summary>
        protected List<VBDetailDTO> GetDetailDTO(IQueryable<t_vip_birthday_plan_detail> details)
        {
            var list = details.ToList();
            var result = new List<VBDetailDTO>();
            if (list.Count == 0)
                return result;
            if (list[0].plan_type == PlanType.BrandPlan)
            {
                // Left join against the brand table on code_no; composing the join over details
                // runs that query again in the database.
                var q2 = (from detail in details
                    join brand in Repository.t_bd_item_brand on detail.code_no equals brand.item_brand into
                        brandInto
                    from brandFrom in brandInto.DefaultIfEmpty()
                    select new VBDetailDTO
                    {
                        // When no brand matches, brandFrom is null and CodeName comes back null,
                        // while the detail row itself is kept.
                        PlanNo = detail.plan_no,
                        PlanType = detail.plan_type,
                        CodeNo = detail.code_no,
                        CodeName = brandFrom.item_brandname,
                    }).ToList();
                return q2;
            }
            if (list[0].plan_type == PlanType.Item_clsPlan)
            {
                // Same left join pattern, resolving code_no against the item class table.
                var q2 = (from detail in details
                    join brand in Repository.t_bd_item_cls on detail.code_no equals brand.item_clsno into
                        brandInto
                    from brandFrom in brandInto.DefaultIfEmpty()
                    select new VBDetailDTO
                    {
                        PlanNo = detail.plan_no,
                        PlanType = detail.plan_type,
                        CodeNo = detail.code_no,
                        CodeName = brandFrom.item_clsname,
                    }).ToList();
                return q2;
            }
            if (list[0].plan_type == PlanType.ItemPlan)
            {
                // For item plans, code_no is matched to item_no in the item info table.
                var q2 = (from detail in details
                    join itemInfo in Repository.t_bd_item_info on detail.code_no equals itemInfo.item_no into
                        itemInfoInto
                    from itemInfoFrom in itemInfoInto.DefaultIfEmpty()
                    select new VBDetailDTO
                    {
                        PlanNo = detail.plan_no,
                        PlanType = detail.plan_type,
                        CodeNo = detail.code_no,
                        CodeName = itemInfoFrom.item_name,
                    }).ToList();
                return q2;
            }
            return result;
        }
    }
}
