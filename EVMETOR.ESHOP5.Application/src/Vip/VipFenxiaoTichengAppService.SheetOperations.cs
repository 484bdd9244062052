/*
 * Saves commission plans, each made of a master row plus detail rows keyed by code, and moves
 * plans into the approved and stopped states. Insert and Modify build entities from the DTO before
 * opening a transaction. Inside the transaction they run the Before hook, then validation, then
 * the writes, then the After hook, and commit; failed validation rolls back and returns null.
 * Exceptions inside each try block become the error message, while a null DTO throws to the
 * caller. LoadCodeDetail reads a plan's detail rows back, naming each code from a lookup table
 * chosen by push type, and can return one page of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Linq.Expressions;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipFenxiaoTichengAppService : BaseInfoAppService<VipFenxiaoTichengDTO, VipFenxiaoTichengDetailDTO, t_vip_fa_plan_master>
    {
        protected ISysSettingService _sysSetSrv; //参数设置
        private IOperGrantService _operGrant;//操作员权限领域对象
        protected ISheetNoService _sheetNoSrv; //单据服务

        /// <summary>
        /// Entities are built before the transaction starts. A missing detail list or a detail with
        /// a null code_no therefore throws inside the try, and the catch reports it through error
        /// with a null result.
        /// </summary>
        public override VipFenxiaoTichengDetailDTO Insert(VipFenxiaoTichengDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
 
            try
            {
                //创建方案主记录
                var master = CreateNewMaster(data, operId, branchNo);                              
                var details = data.detail;
                // Each detail row takes master.plan_no, so CreateNewMaster must already have set
                // the plan number on the master.
                var detailEntities = details.Select(t => this.CreateDetails(t, master.plan_no)).ToList();
                //并执行保存
                using (var t0 = Repository.Database.BeginTransaction())
                {
                    // BeforeInsert runs ahead of validation, so ValidateBeforeInsert sees whatever
                    // the hook sets on the master.
                    BeforeInsert(master, operId, operName, branchNo, branchName);
                    //执行插入前校验
                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        t0.Rollback();
                        return null;
                    }
                    Repository.Add<t_vip_fa_plan_master>(master);
                    // An empty detail list skips the add, so a plan can be saved with its master
                    // row alone.
                    if (detailEntities != null && detailEntities.Count() > 0)
                    {
                        Repository.Add<t_vip_fa_plan_detail>(detailEntities);
                    }
                    Repository.Save();
                    // AfterInsert runs before Commit, so its work shares the transaction. If it
                    // throws, the transaction is disposed uncommitted and the catch reports the
                    // error.
                    AfterInsert(master, operId, operName, branchNo, branchName);
                    t0.Commit();
                }
                // The return DTO is shaped only after a successful commit, outside the
                // transaction.
                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        public override VipFenxiaoTichengDetailDTO Modify(VipFenxiaoTichengDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // CreateUpdateMaster copies only the editable fields from the DTO. The approval
                // and stop fields are filled from the stored row below, so an edit cannot change a
                // plan's state.
                var master = CreateUpdateMaster(data);
                var old = Repository.t_vip_fa_plan_master.Where(t => t.plan_no == master.plan_no)
                    .Select(t => new { t.approve_flag, t.confirm_man, t.confirm_date, t.stop_man, t.stop_date }).FirstOrDefault();
                // When no stored row matches the plan number, the state fields keep whatever
                // CreateUpdateMaster left in them.
                if (old != null)
                {
                    master.approve_flag = old.approve_flag;
                    master.confirm_man = old.confirm_man;
                    master.confirm_date = old.confirm_date;
                    master.stop_man = old.stop_man;
                    master.stop_date = old.stop_date;
                }
               
                //设置明细
                var detail = data.detail;
                var details = detail.Select(t => this.CreateDetails(t, master.plan_no)).ToList();

                // The stored details are loaded before the transaction. Together with the remove
                // and add below, they replace the plan's detail set wholesale: with stored codes
                // A,B and DTO codes B,C, A and B are removed, and B and C are added.
                var details_del = Repository.t_vip_fa_plan_detail.Where(t => t.plan_no == master.plan_no).ToList();
                //保存
                using (var t0 = Repository.Database.BeginTransaction())
                {
                    BeforeModify(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        t0.Rollback();
                        return null;
                    }
                    // The master update and the detail replacement are written by one Save, so
                    // they commit or fail together.
                    Repository.Update<t_vip_fa_plan_master>(master);
                    Repository.Remove<t_vip_fa_plan_detail>(details_del);
                    Repository.Add<t_vip_fa_plan_detail>(details);
                    Repository.Save();
                    AfterModify(master, operId, operName, branchNo, branchName);
                    t0.Commit();
                }
                DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Delete runs only validation, with no Before or After hook. It removes the master and all
        /// of its detail rows in one transaction.
        /// </summary>
        public override bool Delete(VipFenxiaoTichengDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {

                var master = CreateEntityForDelete(data);
                // Details are looked up by the DTO's plan number, the same key
                // CreateEntityForDelete is given.
                var details = Repository.t_vip_fa_plan_detail.Where(t => t.plan_no == data.plan_no).ToList();
             
                //保存
                using (var t0 = Repository.Database.BeginTransaction())
                {
                    // On failed validation nothing is removed, and error carries the validation
                    // message.
                    if (!ValidateBeforeDelete(master, operId, operName, branchNo, branchName, ref error))
                    {
                        t0.Rollback();
                        return false;
                    }
                    Repository.Remove(master);
                    Repository.Remove(details);
                    Repository.Save();
                    t0.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Approval reads the stored master rather than the DTO, so only the plan number in data
        /// matters.
        /// </summary>
        public virtual bool ApproveSheet(VipFenxiaoTichengDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // When no row matches, master is null. Validation then reads approve_flag on null
                // and throws, and the catch turns that into error and false.
                var master = Repository.t_vip_fa_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no); //单据主档记录
                using (var t0 = Repository.Database.BeginTransaction())
                {
                    //执行审核前判断
                    if (!ValidateBeforeApprove(master, operId, operName, branchNo, branchName, ref error))
                    {
                        t0.Rollback();
                        return false;
                    }
                    //创建审核表对象
                    var entity = CreateApproveMaster(master, operId);
                    Repository.Update<t_vip_fa_plan_master>(entity);
                    Repository.Save();
                    t0.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// A plan can be approved when approve_flag is null, empty or "0". For example, "1" fails
        /// with the status message and leaves the row untouched.
        /// </summary>
        protected virtual bool ValidateBeforeApprove(t_vip_fa_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {

            if (!string.IsNullOrEmpty(entity.approve_flag))
            {
                if (entity.approve_flag != "0")    //当前不在在录入中
                {
                    message = "单据状态不符合审核条件，请检查！";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// StopSheet follows the same flow as ApproveSheet: load the stored master by plan number,
        /// validate, write the entity built by CreateStopMaster, and commit.
        /// </summary>
        public virtual bool StopSheet(VipFenxiaoTichengDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {       
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // A null master reaches ValidateBeforeStop unchanged when no plan matches.
                var master = Repository.t_vip_fa_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no); //单据主档记录             
                using (var t0 = Repository.Database.BeginTransaction())
                {                                           
                    //执行终止前判断
                    if (!ValidateBeforeStop(master, operId, operName, branchNo, branchName, ref error))
                    {
                        t0.Rollback();
                        return false;                    
                    }
                    var entity = CreateStopMaster(master, operId); //创建终止表对象
                    Repository.Update(entity);
                    Repository.Save();
                    t0.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The master is built only from fields editable on screen. The approval and stop fields
        /// are left unset here for Modify to fill from the database.
        /// </summary>
        public virtual t_vip_fa_plan_master CreateUpdateMaster(VipFenxiaoTichengDetailDTO dto)
        {
            if (dto == null) return null;
            var master = new t_vip_fa_plan_master()
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                push_type = dto.push_type.ToUpper(),
                push_way = dto.push_way,
                vip_type = dto.vip_type,
                oper_date=dto.oper_date,
                oper_man=dto.oper_man,
                deduct_rate2 = dto.deduct_rate2,
                deduct_rate1 = dto.deduct_rate1
            };
            return master;
        }

        /// <summary>
        /// A null detail DTO yields null instead of an entity.
        /// </summary>
        public virtual t_vip_fa_plan_detail CreateDetails(VipFenxiaoTichengCodeDTO detailDto, string plan_no)
        {
            if (detailDto == null) return null;
            var detail = new t_vip_fa_plan_detail()
            {
                plan_no = plan_no,
                code_no = detailDto.code_no.Trim(),
                push_amt = detailDto.push_amt
            };
            return detail;
        }
       
        protected override bool ValidateBeforeInsert(t_vip_fa_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        public virtual List<VipFenxiaoTichengCodeDTO> LoadCodeDetail(string planNo, string pushType, int? pageIndex, int? pageSize, out int total)
        {
            IQueryable<VipFenxiaoTichengCodeDTO> codeDetailList;
            switch (pushType.Trim().ToUpper())
            {
                case "C":
                    // An inner join is used, so a detail row whose code has no matching class is
                    // left out of both the list and total.
                    codeDetailList = (from q1 in Repository.t_vip_fa_plan_detail
                                      join c in Repository.t_bd_item_cls
                                      on q1.code_no equals c.item_clsno
                                      where q1.plan_no == planNo
                                      select new VipFenxiaoTichengCodeDTO()
                                      {
                                          code_no = q1.code_no,
                                          code_name = c.item_clsname,
                                          push_amt = q1.push_amt.HasValue ? (decimal)q1.push_amt : 0
                                      });
                    break;
                case "B":
                    // As above, detail rows whose code has no brand entry are dropped.
                    codeDetailList = (from q1 in Repository.t_vip_fa_plan_detail
                                      join c in Repository.t_bd_item_brand
                                      on q1.code_no equals c.item_brand
                                      where q1.plan_no == planNo
                                      select new VipFenxiaoTichengCodeDTO()
                                      {
                                          code_no = q1.code_no,
                                          code_name = c.item_brandname,
                                          push_amt = q1.push_amt.HasValue ? (decimal)q1.push_amt : 0
                                      });
                    break;
                case "I":
                    // As above, detail rows whose code has no item entry are dropped.
                    codeDetailList = (from q1 in Repository.t_vip_fa_plan_detail
                                      join c in Repository.t_bd_item_info
                                      on q1.code_no equals c.item_no
                                      where q1.plan_no == planNo
                                      select new VipFenxiaoTichengCodeDTO()
                                      {
                                          code_no = q1.code_no,
                                          code_name = c.item_name,
                                          push_amt = q1.push_amt.HasValue ? (decimal)q1.push_amt : 0
                                      });
                    break;
                default:
                    // Without a lookup table, every detail row of the plan is returned and
                    // code_name stays unset.
                    codeDetailList = from t in Repository.t_vip_fa_plan_detail
                                     where t.plan_no == planNo
                                     select new VipFenxiaoTichengCodeDTO()
                                     {
                                         code_no = t.code_no,                                    
                                         push_amt = t.push_amt.HasValue ? (decimal)t.push_amt : 0                                        
                                     };
                    break;
            }
            // total counts every matching row before paging, so callers get the full size along
            // with one page.
            total = codeDetailList.Count();
            // Paging applies only when both values are given. Otherwise the whole ordered list is
            // returned.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex counts from 1: pageIndex 3 with pageSize 20 skips 40 rows and takes
                // 20. Ordering by code_no before Skip gives a stable page order, which LINQ to
                // Entities requires for Skip.
                var list = codeDetailList.OrderBy(t => t.code_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
                return list;
            }
            var resultList = codeDetailList.OrderBy(t => t.code_no).ToList();
            return resultList;
        }
    }
}
