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
        private ISheetNoService _sheetNoSrv;
        private VBValidator _vbValidator;

        public VBAppService()
        {
            _sheetNoSrv = new Domain.Common.Implement.SheetNoService();
            _vbValidator = new VBValidator();
        }

        /// <summary>
        /// 转义为VBMasterDTO（单据号，操作员和确认员转展示字段），
        /// 不处理查询分店时使用的BranchNoList
        /// </summary>
        /// <returns></returns>
        protected VBMasterDTO GetMasterDto(t_vip_birthday_plan_master master)
        {
            var dto = new VBMasterDTO()
            {
                PlanNo = master.plan_no,
                PlanName = master.plan_name,
                PlanMemo = master.plan_memo,
                BeginDate = master.begin_date,
                EndDate = master.end_date,
                Weeks = master.weeks,
                VipType = master.vip_type,

                // OperDate为datetime类型
                OperDate = master.oper_date,
                OperMan = master.oper_man,
                ConfirmDate = master.confirm_date,
                ConfirmMan = master.confirm_man,
                StopDate = master.stop_date,
                StopMan = master.stop_man,
                PlanType = master.plan_type,
                DayType = master.day_type,
                DiscountValue = master.discount_value,
                MaxNum = master.max_num
            };
            // An id that is blank leaves the name null. An id that is set but not found in
            // t_sys_operator gives an empty name. Each id that is set costs one Find, so a plan
            // can need up to four lookups.
            if (!String.IsNullOrWhiteSpace(dto.OperMan))
            {
                var oper = Repository.t_sys_operator.Find(dto.OperMan);
                dto.OperManName = oper == null ? String.Empty : oper.oper_name;
            }
            if (!String.IsNullOrWhiteSpace(dto.ConfirmMan))
            {
                var confirm = Repository.t_sys_operator.Find(dto.ConfirmMan);
                dto.ConfirmManName = confirm == null ? String.Empty : confirm.oper_name;
            }
            if (!String.IsNullOrWhiteSpace(dto.StopMan))
            {
                var stop = Repository.t_sys_operator.Find(dto.StopMan);
                dto.StopManName = stop == null ? String.Empty : stop.oper_name;
            }
            // An unknown vip_type gives an empty VipTypeName; a blank one leaves it null.
            if (!String.IsNullOrWhiteSpace(dto.VipType))
            {
                var vipType = Repository.t_rm_vip_type.Find(dto.VipType);
                dto.VipTypeName = vipType == null ? String.Empty : vipType.type_name;
            }
            return dto;
        }

        protected List<VBDetailDTO> GetDetailDto(IQueryable<t_vip_birthday_plan_detail> details)
        {
            // Only the key columns are projected here; CodeName stays null.
            return details.Select(u => new VBDetailDTO
            {
                CodeNo = u.code_no,
                PlanNo = u.plan_no,
                PlanType = u.plan_type,
            }).ToList();
        }

        public List<VBDetailDTO> GetFooterDTO(List<VBDetailDTO> details)
        {
            // Always returns an empty list; detail lists have no footer row.
            return new List<VBDetailDTO>();
        }

        public List<string> QueryBranchList(string planNo)
        {
            return Repository.t_vip_birthday_plan_branch
                .Where( u => u.plan_no == planNo)
                .Select(u => u.branch_no)
                .ToList();
        }

        protected override IQueryable<VBMasterDTO> CreateEntityDTO(IQueryable<t_vip_birthday_plan_master> entities, string query)
        {
            return default(IQueryable<VBMasterDTO>);
        }

        protected override System.Linq.Expressions.Expression<Func<VBMasterDTO, object>> CreateDefaultOrderByExpression()
        {
            return default(System.Linq.Expressions.Expression<Func<VBMasterDTO, object>>);
        }

        public override VBMasterDTO Insert(VBMasterDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                // Details and branches are built before the transaction starts. A null details
                // list or BranchNoList throws here, and the catch below turns that into error.
                var entity = CreateNewMaster(data, operId, branchNo);
                var details = data.details.Select(d => CreateDetail(entity.plan_no, d)).ToList();
                var branches = CreateBranches(data, entity.plan_no);

                // On a validation failure the rollback runs before the null return, so nothing
                // staged by BeforeInsert is kept.
                using (var trans = Repository.Database.BeginTransaction())
                {
                    if (String.IsNullOrEmpty(operId))
                        throw new ArgumentNullException("operId");
                    if (String.IsNullOrEmpty(branchNo))
                        throw new ArgumentNullException("branchNo");

                    BeforeInsert(entity, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return null;
                    }

                    if (!SaveNewEntity(entity, details, branches, operId, branchNo, ref error))
                        return null;

                    AfterInsert(entity, operId, operName, branchNo, branchName);
                    trans.Commit();
                }

                DealReturnDtoAfterSave(ref data, entity, branches, details);

                return data;
            }
            catch (Exception ex)
            {
                // Only the exception message is returned here. Delete, StopSheet and ApproveSheet
                // return ex.ToString(), which includes the stack trace.
                error = ex.Message;
                return null;
            }
        }

        protected void DealReturnDtoAfterSave(ref VBMasterDTO dto,
            t_vip_birthday_plan_master entity, List<t_vip_birthday_plan_branch> branches, List<t_vip_birthday_plan_detail> details)
        {
            // dto is replaced by a fresh DTO built from the saved entity, so caller-only fields on
            // the incoming DTO are not returned.
            dto = GetMasterDto(entity);

            var branchNos = branches.Select(u => u.branch_no).ToList();
            // Only branches found in t_bd_branch_info appear in BranchNoList; unknown branch
            // numbers drop out of the returned list.
            var branchInfoList = Repository.t_bd_branch_info.Where(u => branchNos.Contains(u.branch_no))
                .Select(u => new VBMasterDTO.BranchInfo
                {
                    BranchNo = u.branch_no,
                    BranchName = u.branch_name,
                })
                .ToList();
            dto.BranchNoList = branchInfoList;
            // The returned details carry no CodeName; GetDetails fills names in.
            dto.details = details.Select(u => new VBDetailDTO
            {
                PlanType = u.plan_type,
                PlanNo = u.plan_no,
                CodeNo = u.code_no,
            }).ToList();
        }

        /// <summary>
        /// Every row of a new plan carries the plan_no from CreateNewMaster, so details and
        /// branches can be saved before the master. Each Save runs inside the transaction Insert
        /// opened, so the three writes commit together with that transaction. An exception here is
        /// turned into err and a false return instead of reaching Insert's catch.
        /// </summary>
        protected virtual bool SaveNewEntity(t_vip_birthday_plan_master master, List<t_vip_birthday_plan_detail> details, List<t_vip_birthday_plan_branch> branches,
            string operId, string branchNo, ref string err)
        {
            try
            {
                // Attention: 不要改变此顺序
                if (details != null && details.Count > 0)
                {
                    Repository.Add(details);
                    Repository.Save();
                }

                if (branches != null && branches.Count > 0)
                {
                    Repository.Add(branches);
                    Repository.Save();
                }

                Repository.Add(master);
                Repository.Save();

                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        protected t_vip_birthday_plan_master CreateNewMaster(VBMasterDTO dto, string operId, string branchNo)
        {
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
                // The plan number is taken from the DTO rather than generated, so it must name an
                // existing plan.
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

        protected t_vip_birthday_plan_master CreateUpdateEntity(VBMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_vip_birthday_plan_master
            {
                plan_no = dto.PlanNo,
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
                confirm_man = dto.ConfirmMan,
                confirm_date = dto.ConfirmDate,
                stop_man = dto.StopMan,
                stop_date = dto.StopDate,
                day_type = dto.DayType
            };

            return master;
        }

        /// <summary>
        /// Edits replace everything: all stored detail and branch rows for the plan are removed and
        /// the lists built from the DTO are added. An empty list therefore leaves the plan with no
        /// details or no branches. Exceptions are not caught here and reach Modify's catch, so the
        /// true return carries no information.
        /// </summary>
        protected bool SaveUpdate(t_vip_birthday_plan_master master,
            List<t_vip_birthday_plan_branch> branches,
            List<t_vip_birthday_plan_detail> details,
            string operId, string branchNo, ref string err)
        {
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


            // The master comes from CreateUpdateEntity, so every mapped column is overwritten from
            // the DTO. That includes oper_man and oper_date, which become the editing operator and
            // the current time.
            Repository.Update(master);
            Repository.Save();

            return true;
        }

        public bool Delete(List<string> planNoList, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            if (planNoList == null)
                throw new ArgumentNullException("planNoList");

            try
            {
                using (var trans = Repository.Database.BeginTransaction())
                {
                    Delete(planNoList);

                    trans.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        public bool Delete(List<string> planNoList)
        {
            // Masters are removed through stub entities that carry only the key, without loading
            // them. Branches and details are loaded and removed. One Save writes all three.
            var masters = planNoList.Select(planNo=> new t_vip_birthday_plan_master{ plan_no=planNo }).ToList();
            Repository.Remove(masters);

            var branches = Repository.t_vip_birthday_plan_branch.Where(planNo => planNoList.Contains(planNo.plan_no)).ToList();
            Repository.Remove(branches);

            var details = Repository.t_vip_birthday_plan_detail.Where(u => planNoList.Contains(u.plan_no)).ToList();
            Repository.Remove(details);

            Repository.Save();
            return true;
        }

        public bool StopSheet(List<string> planNoList, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            if (planNoList == null)
                throw new ArgumentNullException("planNoList");

            try
            {
                using (var trans = Repository.Database.BeginTransaction())
                {
                    StopSheet(planNoList, operId);
                    trans.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        public void StopSheet(List<string> planNoList, string operId)
        {
            // Plan numbers that match no row are skipped without error. The current approve_flag
            // is not checked, so any matching plan is marked stopped.
            var masters = Repository.t_vip_birthday_plan_master.Where(u => planNoList.Contains(u.plan_no)).ToList();

            // Every plan in one call gets the same stop timestamp.
            var stopDate = DateTime.Now;
            masters.ForEach(u =>
            {
                u.stop_date = stopDate;
                u.stop_man = operId;
                u.approve_flag = ApprovalStatus.Stopped;
            });
            Repository.Update(masters);
            Repository.Save();
        }

        public bool ApproveSheet(List<string> planNoList, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            if (planNoList == null)
                throw new ArgumentNullException("planNoList");

            try
            {
                using (var trans = Repository.Database.BeginTransaction())
                {
                    ApproveSheet(planNoList, operId);
                    trans.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        public void ApproveSheet(List<string> planNoList, string operId)
        {
            // The current approve_flag is not checked, so approving again overwrites confirm_date
            // and confirm_man.
            var masters = Repository.t_vip_birthday_plan_master.Where(u => planNoList.Contains(u.plan_no)).ToList();

            // Every plan in one call shares a single confirm timestamp.
            var confirmDate = DateTime.Now;
            masters.ForEach(u =>
            {
                u.confirm_date = confirmDate;
                u.confirm_man = operId;
                u.approve_flag = ApprovalStatus.Approved;
            });
            Repository.Update(masters);
            Repository.Save();
        }

        protected t_vip_birthday_plan_detail CreateDetail(string planNo, VBDetailDTO dto)
        {
            return new t_vip_birthday_plan_detail()
            {
                plan_no = planNo,
                plan_type = dto.PlanType,
                code_no = dto.CodeNo,
            };
        }

        private List<t_vip_birthday_plan_branch> CreateBranches(VBMasterDTO masterDto, string planNo)
        {
            var branches = new List<t_vip_birthday_plan_branch>();
            // BranchNoList must not be null. Duplicate branch numbers produce duplicate branch
            // rows.
            branches.AddRange(masterDto.BranchNoList.Select(
                u => new t_vip_birthday_plan_branch
                {
                    plan_no = planNo,
                    branch_no = u.BranchNo
                }));
            return branches;
        }

        protected override t_vip_birthday_plan_master CreateEntity(VBMasterDTO dto)
        {
            var entity = new t_vip_birthday_plan_master();
            entity.plan_no = dto.PlanNo;
            entity.plan_name = dto.PlanName;
            entity.plan_memo = dto.PlanMemo;
            entity.begin_date = dto.BeginDate;
            entity.end_date = dto.EndDate;
            entity.weeks = dto.Weeks;
            entity.vip_type = dto.VipType;
            entity.oper_man = dto.OperMan;
            // A missing OperDate is filled with the current time, so oper_date is never left null.
            entity.oper_date = dto.OperDate == null ? DateTime.Now :
                                    dto.OperDate.GetValueOrDefault();
            entity.confirm_man = dto.ConfirmMan;
            entity.confirm_date = dto.ConfirmDate;
            entity.stop_man = dto.StopMan;
            entity.stop_date = dto.StopDate;
            entity.plan_type = dto.PlanType;
            entity.discount_value = dto.DiscountValue;
            entity.max_num = dto.MaxNum;
            return entity;
        }

        public List<VBOrderDTO> GetOrders(List<Expression<Func<t_vip_birthday_plan_master, bool>>> wheres,
            int? pageIndex, int? pageSize, Expression<Func<VBOrderDTO, object>> orderBy, bool asc,
                out int total)
        {
            // A lifted comparison with a null int? is false, so a null pageIndex or pageSize
            // passes both checks.
            if (pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", String.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", String.Format(Message.ArgOutOfRange, ">0"));

            var list = new List<VBOrderDTO>();

            var query = Repository.Query<t_vip_birthday_plan_master, DateTime?>(wheres, e => e.oper_date, false, pageIndex, pageSize, out total);

            var dtoQuery = GetOrderDTO(query);
            // orderBy is applied to what Repository.Query returns after pageIndex and pageSize
            // were handed to it, not to the whole filtered set.
            if (orderBy != null)
            {
                dtoQuery = asc ? dtoQuery.OrderBy(orderBy) : dtoQuery.OrderByDescending(orderBy);
            }

            var dtos = dtoQuery.ToList();
            if (dtos.Count > 0)
                list.AddRange(dtos);

            return list;
        }

        public List<VBDetailDTO> GetDetails(string planNo, string branchNo, int? pageIndex, int? pageSize,
            out int total)
        {
            if (String.IsNullOrEmpty(planNo))
                throw new ArgumentNullException("planNo");

            // As in GetOrders, null page arguments pass these checks.
            if (pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", String.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", String.Format(Message.ArgOutOfRange, ">0"));


            var list = new List<VBDetailDTO>();
            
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
            // Details are filtered only by plan number and passed unordered to Repository.Query.
            conditions.Add(d => d.plan_no == planNo);

            var query = Repository.Query<t_vip_birthday_plan_detail, object>(conditions,
                null, true, pageIndex, pageSize, out total);

            return query;
        }

        protected List<VBDetailDTO> GetDetailDTO(IQueryable<t_vip_birthday_plan_detail> details)
        {
            var list = details.ToList();
            var result = new List<VBDetailDTO>();
            if (list.Count == 0)
                return result;
            // The first row's plan_type chooses the lookup table for every row, so all details of
            // a plan are expected to share one plan_type. An unrecognised plan_type returns an
            // empty list even when rows exist. The details query runs once more for the join.
            if (list[0].plan_type == PlanType.BrandPlan)
            {
                // Left join: a code_no with no matching brand still yields a row, with CodeName
                // null.
                var q2 = (from detail in details
                    join brand in Repository.t_bd_item_brand on detail.code_no equals brand.item_brand into
                        brandInto
                    from brandFrom in brandInto.DefaultIfEmpty()
                    select new VBDetailDTO
                    {
                        PlanNo = detail.plan_no,
                        PlanType = detail.plan_type,
                        CodeNo = detail.code_no,
                        CodeName = brandFrom.item_brandname,
                    }).ToList();
                return q2;
            }
            if (list[0].plan_type == PlanType.Item_clsPlan)
            {
                // Same left join against t_bd_item_cls; codes that have no matching category keep
                // CodeName null.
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
                // Same left join against t_bd_item_info; items that are not found keep CodeName
                // null.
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
