/*
 * Converts plan records between the t_vip_birthday_plan_master entity and VBMasterDTO, and runs
 * the write operations on them through the base class Repository. GetMasterDto copies the master
 * columns, then looks up display names for the operator, the approver, the stopper and the VIP
 * type. CreateEntity and CreateUpdateEntity build entities from the DTO, and CreateDetail and
 * CreateBranches build the child rows keyed by the plan number. Delete, StopSheet and ApproveSheet
 * each come as a pair: a public wrapper that rejects a null list, opens a database transaction and
 * turns exceptions into an error string, and a worker that changes the rows and then saves once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VBAppService : BaseDataAppService<VBMasterDTO, t_vip_birthday_plan_master>
    {
        private ISheetNoService _sheetNoSrv;
        private VBValidator _vbValidator;

        #region GetMasterDTO 单据头转换

        /// <summary>
        /// Each name lookup is a separate Find by key and runs only when its id is not blank. A
        /// blank id leaves the name null, while an id with no matching row gives an empty string.
        /// For example, OperMan "A01" with no operator row yields OperManName "", but an OperMan of
        /// "" leaves OperManName null.
        /// </summary>
        protected VBMasterDTO GetMasterDto(t_vip_birthday_plan_master master)
        {
            var v = new VBMasterDTO
            {
                PlanNo = master.plan_no,
                PlanName = master.plan_name,
                PlanMemo = master.plan_memo,
                BeginDate = master.begin_date,
                EndDate = master.end_date,
                Weeks = master.weeks,
                VipType = master.vip_type,
                OperDate = master.oper_date,
                OperMan = master.oper_man,
                ConfirmDate = master.confirm_date,
                ConfirmMan = master.confirm_man,
                StopDate = master.stop_date,
                StopMan = master.stop_man,
                PlanType = master.plan_type,
                DayType=master.day_type,
                DiscountValue = master.discount_value,
                MaxNum = master.max_num
            };

            //操作员名字
            if (!string.IsNullOrWhiteSpace(v.OperMan))
            {
                t_sys_operator oper = base.Repository.t_sys_operator.Find(v.OperMan);
                v.OperManName = oper == null ? string.Empty : oper.oper_name;
            }

            //审批员名字
            if (!string.IsNullOrWhiteSpace(v.ConfirmMan))
            {
                t_sys_operator oper = base.Repository.t_sys_operator.Find(v.ConfirmMan);
                v.ConfirmManName = oper == null ? string.Empty : oper.oper_name;
            }

            //终止员名字
            if (!string.IsNullOrWhiteSpace(v.StopMan))
            {
                var mans = base.Repository.t_sys_operator.Find(v.StopMan);
                v.StopManName = mans == null ? string.Empty : mans.oper_name;
            }

            //会员类型名字
            if (!string.IsNullOrWhiteSpace(v.VipType))
            {
                var viptype = base.Repository.t_rm_vip_type.Find(v.VipType);
                v.VipTypeName = viptype == null ? string.Empty : viptype.type_name;
            }

            return v;
        }

        #endregion

        #region GetFooterDTO 单据脚转换

        /// <summary>
        /// Ignores its input and always returns a new empty list, so callers get no footer rows
        /// whatever details they pass.
        /// </summary>
        public List<VBDetailDTO> GetFooterDTO(List<VBDetailDTO> details)
        {
            var list = new List<VBDetailDTO>();

            //此次没有footer行，先返回一个空值
            return list;
        }

        #endregion

        #region CreateEntityDTO

        #endregion

        #region CreateDefaultOrderByExpression

        #endregion

        #region SaveNewEntity 保存单据启用默认

        /// <summary>
        /// Adds the detail rows, then the branch rows, then the master, with its own Save after
        /// each group. A failure at a later step therefore does not undo groups already saved,
        /// unless the caller has opened a transaction. Null or empty detail and branch lists are
        /// skipped. On any exception only the message goes into err, and the result is false.
        /// </summary>
        protected virtual bool SaveNewEntity(
            t_vip_birthday_plan_master master, List<t_vip_birthday_plan_detail> details, List<t_vip_birthday_plan_branch> branches,
            string operId, string branchNo, ref string err)
        {
            try
            {
                if (details != null && details.Count > 0)
                {
                    base.Repository.Add(details);
                    base.Repository.Save();
                }

                if (branches != null && branches.Count > 0)
                {
                    base.Repository.Add(branches);
                    base.Repository.Save();
                }

                base.Repository.Add(master);
                base.Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        #endregion

        #region CreateNewMaster

        #endregion

        #region CreateUpdateEntity

        /// <summary>
        /// Unlike CreateEntity, the operator and the operation time come from operId and the
        /// current clock, not from the DTO. The approval and stop fields are copied from the DTO
        /// exactly as given.
        /// </summary>
        protected t_vip_birthday_plan_master CreateUpdateEntity(VBMasterDTO dto, string operId, string branchNo)
        {
            var v = new t_vip_birthday_plan_master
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
                day_type=dto.DayType
            };

            return v;
        }

        #endregion

        #region Delete

        /// <summary>
        /// The null check sits outside the try, so a null list throws to the caller instead of
        /// being reported through error. A failure inside, including at commit, leaves the
        /// transaction disposed without a commit and returns false. In that case error holds the
        /// full ex.ToString() text, not just the message.
        /// </summary>
        public bool Delete(List<string> planNoList, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (planNoList == null)
                throw new ArgumentNullException("planNoList");

            try
            {
                using (var tran = base.Repository.Database.BeginTransaction())
                {
                    this.Delete(planNoList);
                    tran.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Masters are removed through new objects carrying only plan_no, so no master row is read
        /// first. Branch and detail rows are queried by plan number and then removed. One Save at
        /// the end writes all three removals together. The return value is always true; failures
        /// surface only as exceptions, which the transactional overload catches.
        /// </summary>
        public bool Delete(List<string> planNoList)
        {
            //delete master
            var masterList = planNoList.Select((planNo) => { return new t_vip_birthday_plan_master() { plan_no = planNo }; }).ToList();
            base.Repository.Remove(masterList);

            //delete branch
            List<t_vip_birthday_plan_branch> bn_list = base.Repository.t_vip_birthday_plan_branch.Where(planNo => planNoList.Contains(planNo.plan_no)).ToList();
            base.Repository.Remove(bn_list);

            //delete details
            var detailList = base.Repository.t_vip_birthday_plan_detail.Where(u => planNoList.Contains(u.plan_no)).ToList();
            base.Repository.Remove(detailList);

            base.Repository.Save();
            return true;
        }

        #endregion

        #region StopSheet

        /// <summary>
        /// Same wrapper pattern as Delete; only planNoList and operId are passed on to the worker.
        /// </summary>
        public bool StopSheet(List<string> planNoList, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (planNoList == null)
                throw new ArgumentNullException("planNoList");

            try
            {
                using (var tran = base.Repository.Database.BeginTransaction())
                {
                    this.StopSheet(planNoList, operId);
                    tran.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Loads the masters whose plan_no is in the list. Numbers with no row are skipped without
        /// error, and an empty list updates nothing. Every matched plan gets the same stop
        /// timestamp, taken once before the loop, and its status becomes ApprovalStatus.Stopped.
        /// </summary>
        public void StopSheet(List<string> planNoList, string operId)
        {
            List<t_vip_birthday_plan_master> itemList = base.Repository.t_vip_birthday_plan_master
                .Where(u => planNoList.Contains(u.plan_no))
                .ToList();

            DateTime stopDate = DateTime.Now;
            itemList.ForEach(u =>
            {
                u.stop_date = stopDate;
                u.stop_man = operId;
                u.approve_flag = ApprovalStatus.Stopped;
            });

            base.Repository.Update(itemList);
            base.Repository.Save();
        }

        #endregion

        #region ApproveSheet

        /// <summary>
        /// Same wrapper pattern as Delete, forwarding planNoList and operId to the approving
        /// worker.
        /// </summary>
        public bool ApproveSheet(List<string> planNoList, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            if (planNoList == null)
                throw new ArgumentNullException("planNoList");

            try
            {
                using (var tran = base.Repository.Database.BeginTransaction())
                {
                    this.ApproveSheet(planNoList, operId);
                    tran.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Works like the stop worker but fills confirm_date and confirm_man with one shared
        /// timestamp and the operator, and sets ApprovalStatus.Approved. The current approve_flag
        /// is overwritten without being checked first.
        /// </summary>
        public void ApproveSheet(List<string> planNoList, string operId)
        {
            List<t_vip_birthday_plan_master> itemList = base.Repository.t_vip_birthday_plan_master
                .Where(u => planNoList.Contains(u.plan_no))
                .ToList();

            DateTime confirmDate = DateTime.Now;
            itemList.ForEach(u =>
            {
                u.confirm_date = confirmDate;
                u.confirm_man = operId;
                u.approve_flag = ApprovalStatus.Approved;
            });

            base.Repository.Update(itemList);
            base.Repository.Save();
        }

        #endregion

        #region 关联表处理

        //Detail
        protected t_vip_birthday_plan_detail CreateDetail(string planNo, VBDetailDTO dto)
        {
            // The plan number comes from the argument rather than from dto.PlanNo, so every detail
            // row is tied to the master being saved. CodeName from the DTO is not stored.
            var v = new t_vip_birthday_plan_detail
            {
                plan_no = planNo,
                plan_type = dto.PlanType,
                code_no = dto.CodeNo
            };

            return v;
        }

        //Branch
        private List<t_vip_birthday_plan_branch> CreateBranches(VBMasterDTO masterDto, string planNo)
        {
            // Builds one branch row per BranchNoList entry under the given plan number, keeping
            // only BranchNo. Duplicate branch numbers give duplicate rows. A null BranchNoList
            // makes Select throw ArgumentNullException.
            List<t_vip_birthday_plan_branch> tvbb_list = new List<t_vip_birthday_plan_branch>();
            tvbb_list.AddRange(
                masterDto.BranchNoList.Select(u =>
                {
                    return new t_vip_birthday_plan_branch()
                    {
                        plan_no = planNo,
                        branch_no = u.BranchNo
                    };
                })
            );
            return tvbb_list;
        }

        #endregion

        #region CreateEntity
        /// <summary>
        /// The operator is taken from the DTO as it is. OperDate falls back to the current time
        /// only when it is null. For example, a DTO with OperDate null gets oper_date =
        /// DateTime.Now, while one holding a date keeps that date.
        /// </summary>
        protected override t_vip_birthday_plan_master CreateEntity(VBMasterDTO dto)
        {
            var v = new t_vip_birthday_plan_master();

            v.plan_no = dto.PlanNo;
            v.plan_name = dto.PlanName;
            v.plan_memo = dto.PlanMemo;
            v.begin_date = dto.BeginDate;
            v.end_date = dto.EndDate;
            v.weeks = dto.Weeks;
            v.vip_type = dto.VipType;

            v.oper_man = dto.OperMan;
            v.oper_date = dto.OperDate == null ? DateTime.Now : dto.OperDate.GetValueOrDefault();
            v.confirm_man = dto.ConfirmMan;
            v.confirm_date = dto.ConfirmDate;
            v.stop_man = dto.StopMan;
            v.stop_date = dto.StopDate;

            v.plan_type = dto.PlanType;
            v.discount_value = dto.DiscountValue;
            v.max_num = dto.MaxNum;

            return v;
        }
        #endregion

        #region GetOrders 单据头解析

        #endregion

        #region GetDetails 单据明细解析

        #endregion
    }

    #region 单据头DTO

    /// <summary>
    /// Carries the plan header together with its branch list and its detail lines. The four *Name
    /// properties are for display only: GetMasterDto fills them, and none of the entity builders
    /// read them.
    /// </summary>
    public class VBMasterDTO : BaseEntityDTO
    {
        public VBMasterDTO()
        {
        }

        public string PlanNo { get; set; }

        public string PlanName { get; set; }

        public string PlanMemo { get; set; }

        /// <summary>
        /// When serialized with Newtonsoft.Json, this date is written and read through the custom
        /// EvmetorDateTimeYMDConverter, as are the other attributed dates below.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime BeginDate { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime EndDate { get; set; }

        public string Weeks { get; set; }

        public string VipType { get; set; }

        /// <summary>
        /// Nullable so that an unset operation date can reach CreateEntity, which then uses the
        /// current time instead.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? OperDate { get; set; }

        public string OperMan { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? ConfirmDate { get; set; }

        public string ConfirmMan { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? StopDate { get; set; }

        public string StopMan { get; set; }



        public PlanType PlanType { get; set; }

        public DayType DayType { get; set; }

        public decimal DiscountValue { get; set; }

        public decimal MaxNum { get; set; }

        /// <summary>
        /// CreateBranches reads only BranchNo from each entry, so BranchName is not persisted.
        /// </summary>
        public List<BranchInfo> BranchNoList { get; set; }

        public class BranchInfo
        {
            public string BranchNo { get; set; }
            public string BranchName { get; set; }
        }

        public List<VBDetailDTO> details { get; set; }


        public string OperManName { get; set; }

        public string ConfirmManName { get; set; }

        public string VipTypeName { get; set; }

        public string StopManName { get; set; }
    }

    #endregion

    #region CodeNo

    /// <summary>
    /// Adds no members to BaseItemDTO; it only gives the type its own name.
    /// </summary>
    public class VBCodeNoDTO : BaseItemDTO
    {
        public VBCodeNoDTO()
        {

        }
    }

    #endregion

    #region 明细DTO

    /// <summary>
    /// One detail line of a plan. CreateDetail stores PlanType and CodeNo under the master's plan
    /// number, while PlanNo and CodeName here are not written.
    /// </summary>
    public  class VBDetailDTO 
    {
        public string PlanNo { get; set; }
        public PlanType PlanType { get; set; }
        public string CodeNo { get; set; }
        public string CodeName { get; set; }
    }

    #endregion
}
