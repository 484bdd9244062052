/*
 * Stores and reads a plan sheet: a master row plus certificate lines that share its plan_no.
 * LoadCodeDetail reads a plan's certificate lines, one page at a time. Insert, Modify, Delete,
 * ApproveSheet and StopSheet all work the same way: build the entities, open a database
 * transaction, and call a Validate hook. If the hook fails, it rolls back and the method returns
 * null or false, with the reason put in error by the hook. Otherwise the method saves and commits.
 * Null data throws ArgumentNullException before any work starts. Any later exception is caught,
 * and its message comes back through the ref error.
 */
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
    public partial class PJPlanAppService : BaseInfoAppService<PJPlanDTO, PJPlanDetailDTO, t_vip_pj_plan_master>
    {


        /// <summary>
        /// 方案的领用券，连同券类型与面额
        /// </summary>
        public List<PJPlanDetailCodeDTO> LoadCodeDetail(string planNo, int? pageIndex, int? pageSize, out int total)
        {
            // The left join keeps certificate lines that have no matching giftcert baseinfo row,
            // with null type and amount. Ordering by cert_code keeps pages stable from one call to
            // the next.
            var query = from c in Repository.t_vip_pj_plan_cert
                        join g in Repository.t_rm_giftcert_baseinfo on c.cert_code equals g.cert_code into gs
                        from g in gs.DefaultIfEmpty()
                        where c.plan_no == planNo
                        orderby c.cert_code
                        select new { c.cert_code, g.cert_type, g.cert_amt, c.send_num };
            // The total counts every matching line before paging, so the caller can work out the
            // number of pages.
            total = query.Count();
            // Paging applies only when both values are given; otherwise every line is returned.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex counts from 1. For example, pageIndex 3 with pageSize 20 skips 40
                // lines and takes the next 20.
                query = query.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            // ToList runs the query first, so the null handling below happens in memory. A missing
            // amount becomes 0 and a null send_num becomes 0.
            return query.ToList().Select(c => new PJPlanDetailCodeDTO
            {
                cert_code = c.cert_code,
                cert_type = c.cert_type,
                cert_facevalue = c.cert_amt ?? 0,
                send_num = (int)(c.send_num ?? 0)
            }).ToList();
        }

        /// <summary>
        /// Only the key is set here. Delete then copies in the stored approve_flag so that
        /// validation can check the real status.
        /// </summary>
        protected override t_vip_pj_plan_master CreateEntityForDelete(PJPlanDTO dto)
        {
            var entity = new t_vip_pj_plan_master()
            {
                plan_no = dto.plan_no
            };

            return entity;
        }

        /// <summary>
        /// The base hook runs first, then oper_man and oper_date are set to the operator id and the
        /// local time. These two values therefore override anything the base sets for them.
        /// </summary>
        protected override void BeforeInsert(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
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
                // Starting with an empty list means a null detail list inserts the master alone.
                var detailsEntity = new List<t_vip_pj_plan_cert>();
                if (details != null)
                {
                    // Each line takes the master's plan_no, which ties it to this plan.
                    detailsEntity = details.Select(t => this.CreateDetails(t, master.plan_no)).ToList();
                }

                // The master and its lines are written in one transaction. A failed validation or
                // save leaves neither behind, because an uncommitted transaction is rolled back
                // when it is disposed.
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    // BeforeInsert runs before validation, so the validator sees the operator
                    // fields already set.
                    this.BeforeInsert(master, operId, operName, branchNo, branchName);
                    if (!this.ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }

                    Repository.Add(master);

                    if (detailsEntity != null && detailsEntity.Count() > 0)
                    {
                        Repository.Add(detailsEntity);
                    }

                    // A single Save writes the master and all its lines together.
                    Repository.Save();

                    // AfterInsert runs inside the transaction, before the commit.
                    this.AfterInsert(master, operId, operName, branchNo, branchName);

                    transaction.Commit();
                }
                // This runs after the commit. The returned object is the caller's own DTO, as
                // adjusted by this hook.
                this.DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);

                return data;
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; the caller gets only its message and a null
                // result.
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
                // The stored status, confirm and stop fields are kept, so the update does not reset
                // them and validation sees the real status.
                var stored = Repository.t_vip_pj_plan_master.AsNoTracking().FirstOrDefault(t => t.plan_no == data.plan_no);
                // If no row is found, the status, confirm and stop fields keep whatever
                // CreateUpdateMaster gave them.
                if (stored != null)
                {
                    master.approve_flag = stored.approve_flag;
                    master.confirm_man = stored.confirm_man;
                    master.confirm_date = stored.confirm_date;
                    master.stop_man = stored.stop_man;
                    master.stop_date = stored.stop_date;
                }
                var details = data.detail;
                // A null detail list gives an empty list here. Because the old lines are removed
                // further down, the plan then ends up with no lines.
                var detailsEntity = new List<t_vip_pj_plan_cert>();
                if (details != null)
                {
                    detailsEntity = details.Select(t => this.CreateDetails(t, master.plan_no)).ToList();
                }
                // The current lines are loaded before the transaction so they can be removed as a
                // set.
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
                    // The lines are replaced as a whole: every stored line is removed and every
                    // sent line is added. A line missing from data.detail is therefore deleted.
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

        public override bool Delete(PJPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                var entity = this.CreateEntityForDelete(data);
                // The stored approve_flag is copied onto the key-only entity so that
                // ValidateBeforeDelete can decide based on it.
                var stored = Repository.t_vip_pj_plan_master.AsNoTracking().FirstOrDefault(t => t.plan_no == data.plan_no);
                if (stored != null)
                {
                    entity.approve_flag = stored.approve_flag;
                }
                // All of the plan's certificate lines are removed in the same Save as the master.
                var oldDetailsEntity = Repository.t_vip_pj_plan_cert.Where(t => t.plan_no == data.plan_no).ToList();

                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    // Delete calls no Before or After hook; only validation runs before the
                    // removal.
                    if (!this.ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }

                    Repository.Remove(entity);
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

        public bool ApproveSheet(VipFenxiaoTichengDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {

                // This query loads the row with tracking, unlike Modify and Delete. The validator
                // and CreateApproveMaster work on the current stored state.
                var entity = Repository.t_vip_pj_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!this.ValidateBeforeApprove(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }

                    // The updated master is built from the loaded row and the approving operator
                    // id.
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

        public bool StopSheet(PJPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {

                // StopSheet follows the same steps as ApproveSheet, with the stop validation and
                // the stop builder.
                var entity = Repository.t_vip_pj_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!this.ValidateBeforeStop(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }

                    // The stopped master is built from the loaded row and the stopping operator
                    // id.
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





    }
}
