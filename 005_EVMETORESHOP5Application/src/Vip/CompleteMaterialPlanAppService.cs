using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Application service for completion plans (plan numbers prefixed "WS"); its approval states
    /// match the marketing plan service: "0" unapproved, "1" approved, "2" stopped.
    /// </summary>
    public class CompleteMaterialPlanAppService : BaseInfoAppService<CompleteMaterialPlanDTO
                                                      , CompleteMaterialPlanDetailDTO
                                                      , EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master>
    {
        /// <summary>
        /// 单号生成服务
        /// </summary>
        protected ISheetNoService _sheetNoSrv;
        public CompleteMaterialPlanAppService()
        {
            _sheetNoSrv = new SheetNoService();
        }
        /// <summary>
        ///  构造默认排序的表达式目录树
        /// </summary>
        /// <returns></returns>
        protected override Expression<Func<CompleteMaterialPlanDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<CompleteMaterialPlanDTO, object>> exp = t => t.plan_no;
            return exp;
        }
        /// <summary>
        /// Approval is allowed only from an empty or "0" flag.
        /// </summary>
        protected virtual bool ValidateBeforeApprove(EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master entity,
             string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (!string.IsNullOrEmpty(entity.approve_flag)
                && entity.approve_flag != "0")
            {
                message = "单据状态不符合审核条件，请检查！";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stopping is allowed only from "1".
        /// </summary>
        protected virtual bool ValidateBeforeStop(EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master entity,
            string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (entity.approve_flag != "1")
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 新增营销最终转换为主单
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public virtual EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master CreateNewMaster(CompleteMaterialPlanDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var master = new EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master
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
                chk_cert = dto.chk_cert,
                chk_stored = dto.chk_stored,
                send_acc = dto.send_acc,  
                send_amt = dto.send_amt  
            };
            return master;
        }

        protected override void DealReturnDTOAfterInsert(CompleteMaterialPlanDetailDTO dto,
                t_vip_ws_plan_master entity, string operId, string operName,
                string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }

        /// <summary>
        /// 根据Dto生成主单实体
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public virtual EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master CreateUpdateMaster(CompleteMaterialPlanDetailDTO dto)
        {
            // Null input returns null; the caller must handle it.
            if (dto == null)
            {
                return null;
            }

            // An edit always resets approve_flag to "0" and takes operator fields from the DTO, so
            // they must be sent back unchanged.
            return new EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                vip_type = dto.vip_type,
                send_type = dto.send_type ,
                chk_acc = dto.chk_acc,
                chk_amt = dto.chk_amt,
                chk_cert = dto.chk_cert,
                chk_stored = dto.chk_stored,
                send_amt = dto.send_amt,
                send_acc = dto.send_acc,
                approve_flag = "0",
                oper_date = dto.oper_date,
                oper_man = dto.oper_man
            };
        }


        /// <summary>
        /// 根据dto生成审核待修改的主单实体
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        public virtual EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master CreateApproveMaster(EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master master,
                                     string operId)
        {
            if (master == null)
            {
                return null;
            }
            // Changes the passed entity in place and marks it approved.
            master.approve_flag = "1";
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// 根据dto生成终止待修改的主单实体
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        public virtual EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master CreateStopMaster(EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master master,
                                     string operId)
        {
            if (master == null)
            {
                return null;
            }
            // Stopping sets approve_flag to "2"; stop_man and stop_date record who stopped it and
            // when.
            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }
        
        /// <summary>
        /// 创建指定项目明细
        /// </summary>
        /// <param name="projectDto"></param>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public virtual EVMETOR.ESHOP5.Entity.t_vip_ws_plan_project CreateProjects(CompleteMaterialPlanProjectDTO projectDto,string plan_no)
        {
            if (projectDto ==null)
            {
                return null;
            }
            // Only project_no is copied; the name is for display and is not stored.
            EVMETOR.ESHOP5.Entity.t_vip_ws_plan_project entity = new t_vip_ws_plan_project
            {
                plan_no = plan_no,
                project_no = projectDto.project_no
            };
            return entity;
        }

        /// <summary>
        /// 创建指标对象明细
        /// </summary>
        /// <param name="detailDto"></param>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public virtual EVMETOR.ESHOP5.Entity.t_vip_ws_plan_cert CreateDetails(CompleteMaterialPlanCertDTO detailDto,
            string plan_no)
        {
            if (detailDto == null)
            {
                return null;
            }
            // Only the code and send quantity are stored with the plan number.
            EVMETOR.ESHOP5.Entity.t_vip_ws_plan_cert entity = new EVMETOR.ESHOP5.Entity.t_vip_ws_plan_cert
            {
                plan_no = plan_no,
                cert_code = detailDto.cert_code,
                send_num = detailDto.send_num
            };
            return entity;
        }


        protected override EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master CreateEntity(CompleteMaterialPlanDetailDTO dto, string operId)
        {
            // Returns an empty entity; creation uses CreateNewMaster for the mapping.
            return new t_vip_ws_plan_master();
        }

        protected override t_vip_ws_plan_master CreateEntityForDelete(CompleteMaterialPlanDTO dto)
        {
            // The key alone identifies the row to delete.
            return new EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master { plan_no = dto.plan_no };
        }
    }
}
