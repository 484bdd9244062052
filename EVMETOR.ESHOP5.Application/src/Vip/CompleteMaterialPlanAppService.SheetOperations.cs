/*
 * Handles the write side of plan sheets: creating, editing, deleting, approving and stopping a
 * master row, plus the project rows and certificate rows keyed to it by plan_no, and a paged read
 * of a plan's certificate rows. Insert and Modify build every entity from the DTO first and then
 * open a transaction in which they run the before hook, validate, write, save and run the after
 * hook in that order. Approve and Stop reload the master by plan_no and save whatever the
 * Create…Master helper returns. Each write method throws on a null argument but turns any later
 * exception into the error text and a null or false result.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /*实物补登应用层*/
    public partial class CompleteMaterialPlanAppService : BaseInfoAppService<CompleteMaterialPlanDTO, CompleteMaterialPlanDetailDTO, t_vip_ws_plan_master>
    {
        /// <summary>
        /// Sets up the sheet number service that CreateNewMaster uses to generate a plan_no for
        /// each new plan.
        /// </summary>
        public CompleteMaterialPlanAppService()
        {
            this._sheetNoSrv = new SheetNoService();
        }

        protected override bool ValidateBeforeInsert(t_vip_ws_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {

           // Base validation runs first, but a failed member level check below replaces its
           // message and returns false even if the base check passed.
           var Verify_Base=base.ValidateBeforeInsert(entity,operId,operName,branchNo,branchName,ref message);
           // "ALL" is matched case-insensitively, so "all" or "All" also skips the lookup; any
           // other value must be an existing type_id in t_rm_vip_type.
           if (!"ALL".Equals(entity.vip_type, StringComparison.OrdinalIgnoreCase))
           {
               var count = Repository.t_rm_vip_type.Count(x => x.type_id == entity.vip_type);
               if (count==0)
               {
                   message = "输入的会员等级不存在";
                   return false;
               }
           }
               
            return Verify_Base;
        }

        /// <summary>
        /// The children get master.plan_no, so CreateNewMaster must run before them; a plan number
        /// is therefore taken from the sheet number service even when validation later rejects the
        /// insert.
        /// </summary>
        public override CompleteMaterialPlanDetailDTO Insert(CompleteMaterialPlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                t_vip_ws_plan_master master = CreateNewMaster(data, operId, branchNo);
                var projects = data.projects;
                var details = data.detail;
                var stores = data.stored;
                var tProjects = new List<t_vip_ws_plan_project>();
                var tDetails = new List<t_vip_ws_plan_cert>();
                if (projects != null && projects.Count() > 0)
                {
                    tProjects = projects.Select(t => CreateProjects(t, master.plan_no)).ToList();
                }
                if (details != null && details.Count() > 0)
                {
                    tDetails = details.Select(t => CreateDetails(t, master.plan_no)).ToList();
                }
                // Master and child rows are added and saved together in one transaction; if Save
                // or the after hook throws, Commit is never reached and disposing the transaction
                // rolls the insert back.
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    // The before hook runs ahead of validation, so validation sees the entity as
                    // the hook left it.
                    this.BeforeInsert(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }
                    this.Repository.Add(master);
                    if (tProjects != null && tProjects.Count() > 0)
                        this.Repository.Add(tProjects);
                    if (tDetails != null && tDetails.Count() > 0)
                        this.Repository.Add(tDetails);
                    this.Repository.Save();
                    this.AfterInsert(master, operId, operName, branchNo, branchName);
                    transaction.Commit();
                }
                // Runs only after commit, so the DTO handed back to the caller reflects what was
                // actually stored.
                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }

        }

        protected override bool ValidateBeforeModify(t_vip_ws_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            var Verify_Base = base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
            // Same member level rule as on insert, so an edit cannot point a plan at a level that
            // does not exist.
            if (!"ALL".Equals(entity.vip_type, StringComparison.OrdinalIgnoreCase))
            {
                var count = Repository.t_rm_vip_type.Count(x => x.type_id == entity.vip_type);
                if (count == 0)
                {
                    message = "输入的会员等级不存在";
                    return false;
                }
            }
               

            return Verify_Base;

        }
        /// <summary>
        /// Children are replaced rather than merged: every stored project and certificate row for
        /// the plan is removed and the DTO's rows are added back, so a DTO with no projects or
        /// certificates clears them all.
        /// </summary>
        public override CompleteMaterialPlanDetailDTO Modify(CompleteMaterialPlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                // The master is rebuilt from the DTO, not loaded, so every column it sets,
                // including oper_man and oper_date, takes the DTO's value on update.
                var master = CreateUpdateMaster(data);
                var projects = data.projects;
                var tProjects = new List<t_vip_ws_plan_project>();
                var dbProjects = new List<t_vip_ws_plan_project>();
                var details = data.detail;
                var tDetails = new List<t_vip_ws_plan_cert>();
                var dbDetails = new List<t_vip_ws_plan_cert>();
                var stores = data.stored;
                if (projects != null && projects.Count() > 0)
                {
                    tProjects = projects.Select(t => CreateProjects(t, master.plan_no)).ToList();
                }
                // Existing rows are read before the transaction opens, and the Remove calls inside
                // it act on this snapshot.
                dbProjects = Repository.t_vip_ws_plan_project.Where(t => t.plan_no == master.plan_no).ToList();
                if (details != null && details.Count() > 0)
                {
                    tDetails = details.Select(t => CreateDetails(t, master.plan_no)).ToList();
                }
                dbDetails = Repository.t_vip_ws_plan_cert.Where(t => t.plan_no == master.plan_no).ToList();

                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    this.BeforeModify(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }
                    this.Repository.Update(master);
                    if (dbProjects != null && dbProjects.Count() > 0)
                        this.Repository.Remove(dbProjects);
                    if (tProjects != null && tProjects.Count() > 0)
                        this.Repository.Add(tProjects);
                    if (dbDetails != null && dbDetails.Count() > 0)
                        this.Repository.Remove(dbDetails);
                    if (tDetails != null && tDetails.Count() > 0)
                        this.Repository.Add(tDetails);
                    this.Repository.Save();
                    this.AfterModify(master, operId, operName, branchNo, branchName);
                    transaction.Commit();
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
        /// The master is removed through a stub that carries only plan_no, and the plan's project
        /// and certificate rows are removed in the same save.
        /// </summary>
        public override bool Delete(CompleteMaterialPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                var entity = CreateEntityForDelete(data);
                // Queried by data.plan_no before the transaction, so the children removed are
                // those present when Delete was called.
                var dbProjects = Repository.t_vip_ws_plan_project.Where(t => t.plan_no == data.plan_no).ToList();
                var dbDetails = Repository.t_vip_ws_plan_cert.Where(t => t.plan_no == data.plan_no).ToList();
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }
                    this.Repository.Remove(entity);
                    this.Repository.Remove(dbProjects);
                    this.Repository.Remove(dbDetails);
                    this.Repository.Save();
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

        public virtual bool ApproveSheet(CompleteMaterialPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                // Yields null when no plan has this number; that null goes straight to
                // ValidateBeforeApprove and CreateApproveMaster.
                t_vip_ws_plan_master entity = Repository.t_vip_ws_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeApprove(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }
                    // Validation sees the stored row, and the entity saved is the one
                    // CreateApproveMaster returns from it.
                    var master = CreateApproveMaster(entity, operId);
                    this.Repository.Update(master);
                    this.Repository.Save();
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
        /// Mirrors ApproveSheet step for step, using the stop validation and CreateStopMaster
        /// instead.
        /// </summary>
        public virtual bool StopSheet(CompleteMaterialPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                // As in ApproveSheet, a missing plan gives a null entity that is passed on
                // unchanged.
                t_vip_ws_plan_master entity = Repository.t_vip_ws_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeStop(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }
                    var master = CreateStopMaster(entity, operId);
                    this.Repository.Update(master);
                    this.Repository.Save();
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
        /// Each new plan starts with approve_flag "0" and gets its number from the sheet service,
        /// using the "WS" prefix and the caller's branch.
        /// </summary>
        public virtual t_vip_ws_plan_master CreateNewMaster(CompleteMaterialPlanDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            // end_date is pushed to the last second of its day: an end date at 08:30 is stored as
            // the same day at 23:59:59, so the plan covers that whole day; a null end_date throws
            // here and Insert reports it as an error.
            var entity = new t_vip_ws_plan_master()
            {
                plan_no = _sheetNoSrv.GetSheetNo("WS", branchNo),
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                approve_flag = "0",
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                send_type = dto.send_type,
                vip_type = dto.vip_type,
                oper_man = operId,
                oper_date = DateTime.Now,
                chk_amt = dto.chk_amt,
                chk_acc = dto.chk_acc,
                chk_cert=dto.chk_cert,
                chk_stored=dto.chk_stored,
                send_acc=dto.send_acc,
                send_amt=dto.send_amt
                
            };
            return entity;
        }

        /// <summary>
        /// Copies the generated plan_no and the operator fields back into the caller's DTO, since
        /// the DTO arrived without them.
        /// </summary>
        protected override void DealReturnDTOAfterInsert(CompleteMaterialPlanDetailDTO dto, t_vip_ws_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }


        /// <summary>
        /// An edited plan goes back to approve_flag "0", and its end_date gets the same end-of-day
        /// rule as on insert.
        /// </summary>
        public virtual t_vip_ws_plan_master CreateUpdateMaster(CompleteMaterialPlanDetailDTO dto)
        {
            if (dto == null)
            {
                return null;
            }
            var master = new t_vip_ws_plan_master()
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                vip_type = dto.vip_type,
                send_type = dto.send_type,
                chk_acc = dto.chk_acc,
                chk_amt = dto.chk_amt,
                chk_cert=dto.chk_cert,
                chk_stored=dto.chk_stored,
                send_amt=dto.send_amt,
                send_acc=dto.send_acc,
                approve_flag = "0",
                oper_date = dto.oper_date,
                oper_man = dto.oper_man
            };
            return master;
        }

        /// <summary>
        /// Builds one project row tied to the given plan number; a null DTO yields null.
        /// </summary>
        public virtual t_vip_ws_plan_project CreateProjects(CompleteMaterialPlanProjectDTO projectDto, string plan_no)
        {
            if (projectDto == null)
            {
                return null;
            }
            var entity = new t_vip_ws_plan_project()
            {
                plan_no = plan_no,
                project_no = projectDto.project_no
            };
            return entity;
        }

        /// <summary>
        /// Builds one certificate row with the plan number, certificate code and send count from
        /// the DTO.
        /// </summary>
        public virtual t_vip_ws_plan_cert CreateDetails(CompleteMaterialPlanCertDTO detailDto, string plan_no)
        {
            if (detailDto == null)
            {
                return null;
            }
            var entity = new t_vip_ws_plan_cert()
            {
                plan_no = plan_no,
                cert_code = detailDto.cert_code,
                send_num = detailDto.send_num
            };
            return entity;
        }

        protected override t_vip_ws_plan_master CreateEntity(CompleteMaterialPlanDetailDTO dto, string operId)
        {
            t_vip_ws_plan_master subject = new t_vip_ws_plan_master();
            return subject;
        }

        /// <summary>
        /// Only the key is set, which is what Remove needs to identify the row.
        /// </summary>
        protected override t_vip_ws_plan_master CreateEntityForDelete(CompleteMaterialPlanDTO dto)
        {
            return new t_vip_ws_plan_master()
            {
                plan_no = dto.plan_no
            };
        }


        /// <summary>
        /// The inner join leaves out plan certificate rows whose cert_code has no base info record,
        /// and both total and the list count only joined rows.
        /// </summary>
        public virtual List<CompleteMaterialPlanCertDTO> LoadCodeDetail(string planNo, int? pageIndex, int? pageSize, out int total)
        {
            // cert_type "2" and "1" each map to a fixed label and any other code falls into a
            // third label; cert_num simply copies send_num.
            var tempQuery =
                Repository.t_vip_ws_plan_cert
                .Join(Repository.t_rm_giftcert_baseinfo, t => t.cert_code, g => g.cert_code, (t, g) => new { t, g })
                .Where(t => t.t.plan_no == planNo)
                .Select(t=>new  CompleteMaterialPlanCertDTO
                {
                    cert_code=t.t.cert_code,
                    cert_amt=t.g.cert_amt,
                    cert_type= t.g.cert_type=="2"?"折扣券":t.g.cert_type=="1"?"领用券":"代金券",
                    send_num=t.t.send_num,
                    cert_num=t.t.send_num
                });
            // total is counted before paging, so it gives the full row count for the plan, not the
            // size of the returned page.
            total = tempQuery.Count();
            // Paging needs both values; if either is null every row is returned. pageIndex is
            // 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes rows 41 to 60.
            if (pageIndex != null && pageSize != null)
            {
                // Ordering by the label text and then cert_code gives Skip a stable order, so
                // pages do not overlap.
                var list = tempQuery.OrderBy(t => new { t.cert_type, t.cert_code }).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
                return list;
            }
            return tempQuery.OrderBy(t => new { t.cert_type,t.cert_code }).ToList();
        }

    }
}
