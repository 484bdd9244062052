using System;
using System.Collections.Generic;
using System.Linq;

using System.Linq.Expressions;
using System.Data.Entity;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.ISHOP4.BLL;


namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Plan master with its cert detail rows. Status moves from 未审核 to 已审核 to 已终止, and each change
    /// is checked before it is saved.
    /// </summary>
    public class PJPlanAppService : BaseInfoAppService<PJPlanDTO, PJPlanDetailDTO, t_vip_pj_plan_master>
    {

        protected ISysSettingService _sysSetSrv;

        private IOperGrantService _operGrant;
        protected ISheetNoService _sheetNoSrv;

        public PJPlanAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
        }


        /// <summary>
        /// Insert and Modify below build their own entities through CreateNewMaster and
        /// CreateUpdateMaster and do not call this.
        /// </summary>
        protected override t_vip_pj_plan_master CreateEntity(PJPlanDetailDTO dto, string operId)
        {
            return new t_vip_pj_plan_master();
        }

        /// <summary>
        /// Only the key is set here. Delete copies the stored approve_flag onto it afterwards so
        /// that ValidateBeforeDelete can check the real status.
        /// </summary>
        protected override t_vip_pj_plan_master CreateEntityForDelete(PJPlanDTO dto)
        {
            var entity = new t_vip_pj_plan_master()
            {
                plan_no = dto.plan_no
            };

            return entity;
        }

        protected override void BeforeInsert(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            // These run after the base hook, so they override any operator or date the base sets.
            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
        }

        protected override void BeforeModify(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_man = operId;
        }

        protected override Expression<Func<PJPlanDTO, object>> CreateDefaultOrderByExpression()
        {
            return t => t.plan_no;
        }

        public override PJPlanDetailDTO Insert(PJPlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                //创建master
                var master = this.CreateNewMaster(data, operId, branchNo);

                //创建detail
                var details = data.detail;
                var detailsEntity = new List<t_vip_pj_plan_cert>();
                if (details != null)
                {
                    // The master must exist first because every cert row takes its plan_no. A
                    // detail with a null cert_code throws on Trim, and the catch below reports
                    // that through error.
                    detailsEntity = details.Select(t => this.CreateDetails(t, master.plan_no)).ToList();
                }

                // The master and cert rows commit together. If validation fails, the transaction
                // rolls back and the method returns null with error set.
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    // Stamping happens before validation, so validation sees the operator and
                    // date.
                    this.BeforeInsert(master, operId, operName, branchNo, branchName);
                    if (!this.ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }

                    Repository.Add(master);

                    // A plan with no cert rows is allowed, and nothing is added for it.
                    if (detailsEntity != null && detailsEntity.Count() > 0)
                    {
                        Repository.Add(detailsEntity);
                    }

                    Repository.Save();

                    this.AfterInsert(master, operId, operName, branchNo, branchName);

                    transaction.Commit();
                }
                // The passed DTO is updated with the generated plan_no and operator data and
                // returned to the caller.
                this.DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);

                return data;
            }
            catch (Exception ex)
            {
                // Only a null argument throws to the caller. Every other failure comes back as
                // error text with a null result.
                error = ex.Message;
                return null;
            }
        }

        public override PJPlanDetailDTO Modify(PJPlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                var master = this.CreateUpdateMaster(data);
                var details = data.detail;
                var detailsEntity = new List<t_vip_pj_plan_cert>();
                if (details != null)
                {
                    detailsEntity = details.Select(t => this.CreateDetails(t, master.plan_no)).ToList();
                }
                // Stored cert rows are replaced wholesale: all old rows are removed and the DTO's
                // list is added. A null or empty detail list therefore clears them all.
                var oldDetailsEntity = Repository.t_vip_pj_plan_cert.Where(t => t.plan_no == master.plan_no).ToList();

                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    this.BeforeModify(master, operId, operName, branchNo, branchName);
                    if (!this.ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }

                    this.Repository.Update(master);
                    Repository.Remove(oldDetailsEntity);
                    Repository.Add(detailsEntity);
                    this.Repository.Save();

                    this.AfterModify(master, operId, operName, branchNo, branchName);

                    transaction.Commit();
                }
                this.DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);

                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Approved and stopped plans cannot be deleted. Any other status passes.
        /// </summary>
        protected override bool ValidateBeforeDelete(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (entity.approve_flag == pj_approve_flag.已审核)
            {
                message = "根据业务规则，方案为已审核状态，不允许删除！";
                return false;
            }
            if (entity.approve_flag == pj_approve_flag.已终止)
            {
                message = "根据业务规则，方案为已终止状态，不允许删除！";
                return false;
            }
            return true;
        }

        public override bool Delete(PJPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                var entity = this.CreateEntityForDelete(data);
                // AsNoTracking keeps this loaded row out of the context, so it cannot clash with
                // the key-only entity being removed, which has the same key.
                var stored = Repository.t_vip_pj_plan_master.AsNoTracking().FirstOrDefault(t => t.plan_no == data.plan_no);
                if (stored != null)
                {
                    entity.approve_flag = stored.approve_flag;
                }
                var oldDetailsEntity = Repository.t_vip_pj_plan_cert.Where(t => t.plan_no == data.plan_no).ToList();

                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!this.ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }

                    Repository.Remove(entity);
                    // The master and its cert rows are removed in the same save and commit.
                    Repository.Remove(oldDetailsEntity);
                    Repository.Save();

                    transaction.Commit();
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
        /// Only plan_no is read from data.
        /// </summary>
        public bool ApproveSheet(VipFenxiaoTichengDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {

                // This load is tracked, so CreateApproveMaster changes this same instance. An
                // unknown plan_no leaves it null, and the resulting exception is reported through
                // error.
                var entity = Repository.t_vip_pj_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!this.ValidateBeforeApprove(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }

                    var newEntity = CreateApproveMaster(entity, operId);

                    Repository.Update(newEntity);

                    Repository.Save();

                    transaction.Commit();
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
        /// A plan can be approved only while it is 未审核.
        /// </summary>
        protected bool ValidateBeforeApprove(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (entity.approve_flag != pj_approve_flag.未审核)
            {
                message = "单据状态不符合审核条件，请检查！";
                return false;
            }
            return true;
        }

        public bool StopSheet(PJPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {

                var entity = Repository.t_vip_pj_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!this.ValidateBeforeStop(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }

                    var newEntity = CreateStopMaster(entity, operId);

                    Repository.Update(newEntity);

                    Repository.Save();

                    transaction.Commit();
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
        /// Any plan not already 已终止 can be stopped, including one that was never approved.
        /// </summary>
        protected bool ValidateBeforeStop(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (entity.approve_flag == pj_approve_flag.已终止)
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }
            return true;
        }


        /// <summary>
        /// New plans always start as 未审核, with a plan number that uses the "PJ" prefix for the
        /// given branch.
        /// </summary>
        public virtual t_vip_pj_plan_master CreateNewMaster(PJPlanDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            return new t_vip_pj_plan_master()
            {
                plan_name = dto.plan_name,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                chk_acc = dto.chk_acc,
                chk_amt = dto.chk_amt,
                chk_cert = dto.chk_cert,
                plan_memo = dto.plan_memo,
                send_acc = dto.send_acc,
                send_amt = dto.send_amt,
                vip_type = dto.vip_type,
                oper_man = operId,
                approve_flag = pj_approve_flag.未审核,
                plan_no = _sheetNoSrv.GetSheetNo("PJ", branchNo),//前缀PJ表示配券方案
                oper_date = DateTime.Now
            };
        }


        protected override void DealReturnDTOAfterInsert(PJPlanDetailDTO dto, t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);

            // plan_no is generated on the server, so the caller learns it only from here.
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_name = operName;
            dto.oper_date = entity.oper_date;
        }

        /// <summary>
        /// The status, confirm and stop fields are left unset, and oper_man is filled in by
        /// BeforeModify.
        /// </summary>
        public virtual t_vip_pj_plan_master CreateUpdateMaster(PJPlanDetailDTO dto)
        {
            if (dto == null) return null;

            return new t_vip_pj_plan_master()
            {
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                chk_acc = dto.chk_acc,
                chk_amt = dto.chk_amt,
                chk_cert = dto.chk_cert,
                plan_memo = dto.plan_memo,
                plan_name = dto.plan_name,
                send_acc = dto.send_acc,
                send_amt = dto.send_amt,
                vip_type = dto.vip_type,
                oper_date = DateTime.Now,
                plan_no = dto.plan_no
            };
        }


        /// <summary>
        /// This mutates and returns the same instance. A null input gives a null result.
        /// </summary>
        public t_vip_pj_plan_master CreateApproveMaster(t_vip_pj_plan_master master, string operId)
        {
            if (master == null)
            {
                return null;
            }
            master.approve_flag = pj_approve_flag.已审核;
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// This mutates and returns the same instance, recording who stopped the plan and when. A
        /// null input gives a null result.
        /// </summary>
        public t_vip_pj_plan_master CreateStopMaster(t_vip_pj_plan_master master, string operId)
        {
            if (master == null)
            {
                return null;
            }
            master.approve_flag = pj_approve_flag.已终止;
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// Only plan_no, the trimmed cert_code and send_num are stored. cert_type and
        /// cert_facevalue are not copied.
        /// </summary>
        public t_vip_pj_plan_cert CreateDetails(PJPlanDetailCodeDTO detailDto, string plan_no)
        {
            if (detailDto == null)
            {
                return null;
            }
            var newObj = new t_vip_pj_plan_cert()
            {
                plan_no = plan_no,
                cert_code = detailDto.cert_code.Trim(),
                send_num = detailDto.send_num
            };
            return newObj;
        }


    }
}
