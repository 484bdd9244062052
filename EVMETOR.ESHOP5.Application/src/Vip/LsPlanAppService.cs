/*
 * Holds the service logic for one kind of plan record (a master row plus branch, statistics-cert
 * and send-cert child rows). It converts between DTOs and entities and prepares records for insert
 * and edit. It also approves or stops batches of plans. Insert and edit helpers stamp audit fields
 * and copy the master's plan_no onto every child row, then share one validation routine. Approve
 * and Stop each convert the DTOs, set the status fields on each entity, validate it and write only
 * the changed columns. The whole batch runs inside a single transaction from the shared
 * Repository, which is committed only after every entity passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class LsPlanAppService : BaseReportAppService<VipLsPlanMasterDTO>
    {
        #region 变量
        /// <summary>
        /// Sheet number generator, used only by BeforeInsert to give a new plan its plan_no.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        #endregion

        #region 构造方法
        public LsPlanAppService()
        {
            // Each service instance builds its own generator instead of receiving one.
            _sheetNoSrv = new SheetNoService();
        }
        #endregion
        #region 重写方法

        protected override String GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns>排序字段</returns>
        protected override String GetDefaultSort()
        {
            // Comma-separated sort list: rows order by plan number first and by plan name only
            // when numbers tie.
            return "plan_no,plan_name";
        }
        #endregion

        #region 插入

        /// <summary>
        /// DTO转换为Entity
        /// </summary>
        /// <param name="dto">DTO对象</param>
        /// <returns>返回实体实例</returns>
        public t_vip_ls_plan_master CreateDtoToEntity(VipLsPlanMasterDTO dto)
        {
            t_vip_ls_plan_master entity = new t_vip_ls_plan_master();

            // Copies the master columns one-for-one; the DTO's branch and cert lists are not
            // carried over, so the entity holds master fields only.
            entity = new t_vip_ls_plan_master
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                vip_type = dto.vip_type,
                usedcert_num = dto.usedcert_num,
                approve_flag = dto.approve_flag,
                oper_date = dto.oper_date,
                oper_man = dto.oper_man,
                confirm_date = dto.confirm_date,
                confirm_man = dto.confirm_man,
                stop_date = dto.stop_date,
                stop_man = dto.stop_man,
                branch_flag = dto.branch_flag
                
            };

            return entity;
        }

        /// <summary>
        /// Entity转换为DTO，连同方案的门店、统计券和赠送券
        /// </summary>
        private VipLsPlanMasterDTO ConvertEntityToDto(t_vip_ls_plan_master entity)
        {
            // Captured as a local so the three child queries below filter on a plain string value;
            // each query is run at once by ToList, so the DTO holds loaded lists.
            string planNo = entity.plan_no;
            return new VipLsPlanMasterDTO
            {
                plan_no = entity.plan_no,
                plan_name = entity.plan_name,
                plan_memo = entity.plan_memo,
                begin_date = entity.begin_date,
                end_date = entity.end_date,
                vip_type = entity.vip_type,
                usedcert_num = entity.usedcert_num,
                approve_flag = entity.approve_flag,
                oper_date = entity.oper_date,
                oper_man = entity.oper_man,
                confirm_date = entity.confirm_date,
                confirm_man = entity.confirm_man,
                stop_date = entity.stop_date,
                stop_man = entity.stop_man,
                branch_flag = entity.branch_flag,
                branchs = Repository.t_vip_ls_plan_branch.Where(b => b.plan_no == planNo)
                    .Select(b => new VipLsPlanBranchDTO { plan_no = b.plan_no, branch_no = b.branch_no }).ToList(),
                statistics_certs = Repository.t_vip_ls_statistics_cert.Where(c => c.plan_no == planNo)
                    .Select(c => new VipLsStatisticsCertDTO { plan_no = c.plan_no, cert_code = c.cert_code }).ToList(),
                send_certs = Repository.t_vip_ls_send_cert.Where(c => c.plan_no == planNo)
                    .Select(c => new VipLsSendCertDTO { plan_no = c.plan_no, cert_code = c.cert_code, send_num = c.send_num }).ToList()
            };
        }

        /// <summary>
        /// 业务数据校验前
        /// </summary>
        /// <param name="master">校验实体</param>
        protected void BeforeInsert(
            t_vip_ls_plan_master master, List<t_vip_ls_plan_branch> branchs, 
            List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs,
            String currentOperId, String currentBranchNo)
        {
            // Stamps the creator and creation time from the caller, not from the DTO.
            master.oper_date = DateTime.Now;
            master.oper_man = currentOperId;
            // A new plan starts in state "0", the state before approval ("1") or stop ("2").
            master.approve_flag = "0";
            // The plan number is built from the "LS" prefix and the current branch, and must exist
            // before the child rows below can be linked to it.
            master.plan_no = _sheetNoSrv.GetSheetNo("LS", currentBranchNo);
            // Records the branch that created the plan.
            master.branch_flag = currentBranchNo; //经办机构赋值
            branchs.ForEach(v => { v.plan_no = master.plan_no; });
            statistics_certs.ForEach(v => { v.plan_no = master.plan_no; });
            send_certs.ForEach(v => { v.plan_no = master.plan_no; });
        }

        /// <summary>
        /// 业务数据校验
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <param name="error">错误信息</param>
        protected Boolean ValidateBeforeInsert(
            t_vip_ls_plan_master entity, List<t_vip_ls_plan_branch> branchs, 
            List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs, 
            String currentBranchNo, ref String error)
        {
            // Insert and edit share ValidateEntity, so both paths apply the same rules.
            return ValidateEntity(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error);
        }
        #endregion

        #region 编辑
        /// <summary>
        /// Unlike BeforeInsert, editing keeps the existing plan_no and audit fields and only
        /// re-links the child rows to it.
        /// </summary>
        private void BeforeModify(
            t_vip_ls_plan_master master, List<t_vip_ls_plan_branch> branchs,
            List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs)
        {
            branchs.ForEach(v => { v.plan_no = master.plan_no; });
            statistics_certs.ForEach(v => { v.plan_no = master.plan_no; });
            send_certs.ForEach(v => { v.plan_no = master.plan_no; });
        }

        /// <summary>
        /// 业务数据校验
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <param name="error">错误信息</param>
        private Boolean ValidateBeforeModify(
            t_vip_ls_plan_master entity, List<t_vip_ls_plan_branch> branchs,
            List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs,
            String currentBranchNo, ref String error)
        {
            return ValidateEntity(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error);
        }
        #endregion

        #region 审核
        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="dtos">方案列表</param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <returns>是否成功</returns>
        public Boolean Approve(List<VipLsPlanMasterDTO> dtos, Dictionary<string,object> dicQueryParams, 
            String currentOperId, String currentBranchNo, ref String error)
        { 
            try
            {
                // Entities are rebuilt from the DTOs, so the key and field values come from the
                // caller; only the columns listed below are written back.
                var entities = dtos.ConvertAll<t_vip_ls_plan_master>(v => CreateDtoToEntity(v));
                
                // One transaction covers the whole batch. If any plan fails, none of the batch's
                // status changes are committed.
                using (var t = Repository.Database.BeginTransaction())
                {
                    // An empty list skips the loop, commits nothing and returns true.
                    foreach (t_vip_ls_plan_master entity in entities)
                    {
                        //业务数据校验前
                        BeforeApprove(entity, currentOperId, currentBranchNo);

                        //业务数据校验
                        if (!ValidateBeforeApprove(entity, currentBranchNo, ref error))
                        {
                            // Validation failure ends the batch. For example, with two plans where
                            // the second fails, the first plan's already-saved update is rolled
                            // back too. The error text is whatever the validator set.
                            t.Rollback();
                            return false;
                        }
                        //审核

                        var lstProperties = new List<Expression<Func<t_vip_ls_plan_master, Object>>>();
                        // Only confirm_date, confirm_man and approve_flag are marked for update,
                        // so other columns on the rebuilt entity are not written.
                        lstProperties.Add(e => e.confirm_date);
                        lstProperties.Add(e => e.confirm_man);

                        lstProperties.Add(e => e.approve_flag);

                        Repository.UpdateProperties(entity, lstProperties);
                        // Save runs per entity inside the open transaction, so later plans can see
                        // earlier changes, but nothing is durable until the commit.
                        Repository.Save();
                    }
                    // Reached only when every plan has passed validation and saved.
                    t.Commit();
                    
                }
            }
            catch (Exception ex)
            {
                // Any exception from conversion, validation or saving leaves the transaction
                // uncommitted when the using block disposes it. The exception message is passed
                // back in error.
                error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 业务数据校验前
        /// </summary>
        /// <param name="master">校验实体</param>
        private void BeforeApprove(t_vip_ls_plan_master master, String currentOperId, String currentBranchNo)
        {
            // State "1" marks the plan as approved; the approver and the time come from the caller
            // and the clock.
            master.approve_flag = "1";
            master.confirm_date = DateTime.Now;
            master.confirm_man = currentOperId;
        }
        #endregion
        #region 停用
        /// <summary>
        /// 停用
        /// </summary>
        /// <param name="dtos">方案列表</param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <returns>是否成功</returns>
        public Boolean Stop(List<VipLsPlanMasterDTO> dtos, Dictionary<string, object> dicQueryParams,
            String currentOperId, String currentBranchNo, ref String error)
        {
            try
            {
                // Same batch pattern as Approve: rebuild entities from the DTOs, set the stop
                // fields, validate each one, write only the listed columns, then commit once.
                var entities = dtos.ConvertAll<t_vip_ls_plan_master>(v => CreateDtoToEntity(v));

                using (var t = Repository.Database.BeginTransaction())
                {
                    foreach (t_vip_ls_plan_master entity in entities)
                    {
                        //业务数据校验前
                        BeforeStop(entity, currentOperId, currentBranchNo);

                        //业务数据校验
                        if (!ValidateBeforeStop(entity, ref error))
                        {
                            // A single failed plan rolls back the stop of every plan in the batch
                            // and returns false with the validator's error.
                            t.Rollback();
                            return false;
                        }
                        //停用

                        var lstProperties = new List<Expression<Func<t_vip_ls_plan_master, Object>>>();
                        // Only stop_date, stop_man and approve_flag are written, so the confirm
                        // fields set during approval stay as they are.
                        lstProperties.Add(e => e.stop_date);
                        lstProperties.Add(e => e.stop_man);

                        lstProperties.Add(e => e.approve_flag);

                        Repository.UpdateProperties(entity, lstProperties);
                        // Saved within the transaction; the change becomes durable only through
                        // the commit below.
                        Repository.Save();
                    }
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are turned into a false result with the message in error rather than
                // being rethrown.
                error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 业务数据校验前
        /// </summary>
        /// <param name="master">校验实体</param>
        private void BeforeStop(t_vip_ls_plan_master master, String currentOperId, String currentBranchNo)
        {
            // State "2" marks the plan as stopped and overwrites the approved state "1" in the
            // same approve_flag column.
            master.approve_flag = "2";
            master.stop_date = DateTime.Now;
            master.stop_man = currentOperId;
        }
        #endregion
    }
}
