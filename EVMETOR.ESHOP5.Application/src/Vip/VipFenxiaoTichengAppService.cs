/*
 * Manages member distribution-commission plans (t_vip_fa_plan_master) by overriding
 * BaseInfoAppService hooks and adding builders for new, approved and stopped plan headers. A plan
 * moves through approve_flag values: CreateNewMaster writes "0", CreateApproveMaster sets "1" and
 * CreateStopMaster sets "2". ValidateBeforeStop allows stopping only from "1". The constructor's
 * sheet-number service supplies the plan number, which DealReturnDTOAfterInsert copies back to the
 * caller's DTO.
 */
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.Entity.Validation;
using System.Data.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 普通会员分销提成方案业务处理类 [appService]
    /// </summary>
    public partial class VipFenxiaoTichengAppService : BaseInfoAppService<VipFenxiaoTichengDTO, VipFenxiaoTichengDetailDTO, t_vip_fa_plan_master>
    {
           /// <summary>
           /// Each instance creates its own setting, grant and sheet-number services;
           /// CreateNewMaster needs _sheetNoSrv to allocate plan numbers.
           /// </summary>
           public VipFenxiaoTichengAppService()
           {
               _sysSetSrv = new SysSettingService();
               _operGrant = new OperGrantService();
               _sheetNoSrv = new SheetNoService();
            }

          #region 处理BaseInfoAppService

        protected override void BeforeInsert(t_vip_fa_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            // Base runs first, so the operator and time set next overwrite any values it put in
            // those two fields.
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_man = operId;
            entity.oper_date =DateTime.Now;
        }

        protected override void BeforeModify(t_vip_fa_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }

        protected override Expression<Func<VipFenxiaoTichengDTO, object>> CreateDefaultOrderByExpression()
        {
            // Lists with no requested order sort by plan number.
            Expression<Func<VipFenxiaoTichengDTO, object>> expression = t => t.plan_no;
            return expression;
        }

        /// <summary>
        /// 当单据满足终止条件时可重载的函数
        /// 默认的条件为：单据已生成审核
        /// 可根据各个单据不同业务逻辑重载
        /// </summary>
        /// <param name="entity">单据实体基本信息</param>
        /// <param name="operId">当前操作员工号</param>
        /// <param name="operName">当前操作员姓名</param>
        /// <param name="branchNo">当前操作员所在门店号</param>
        /// <param name="branchName">当前操作员所在门店名称</param>
        /// <param name="message">错误消息返回</param>
        /// <returns>true=满足条件，false=不满足条件</returns>
        protected virtual bool ValidateBeforeStop(t_vip_fa_plan_master entity, string operId, string operName, string branchNo, string branchName,
            ref string message)
        {
            // Only approved plans ("1") may be stopped; new ("0") or already stopped ("2") plans
            // fail with the message set here.
            if (entity.approve_flag != "1")
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据DTO创建一个新的实体以便于保存
        /// </summary>
        /// <param name="dto">单据DTO</param>
        /// <param name="operId">当前操作员工号</param>
        /// <param name="branchNo">当前门店号</param>
        /// <returns>新的单据实体</returns>
        public virtual t_vip_fa_plan_master CreateNewMaster(VipFenxiaoTichengDetailDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null entity, so callers must check the result before saving.
            if (dto == null)
            {
                return null;
            }
            // The plan number comes from the sheet-number service with prefix "FA" for the branch.
            // dto.end_date must have a value and dto.push_type must not be null, or .Value or
            // ToUpper throws. The end date keeps its day and moves to 23:59:59, so a plan ending
            // at 10:30 on some day still covers that whole day.
            t_vip_fa_plan_master entity = new t_vip_fa_plan_master
            {
                plan_no = _sheetNoSrv.GetSheetNo("FA", branchNo),
                plan_name  = dto.plan_name,
                plan_memo = dto.plan_memo,
                approve_flag = "0",
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString()+" 23:59:59"),
                oper_man = operId,
                oper_date = DateTime.Now,
                push_type = dto.push_type.ToUpper(),
                push_way = dto.push_way,
                vip_type = dto.vip_type,
                deduct_rate1 = dto.deduct_rate1,
                deduct_rate2 = dto.deduct_rate2
            };
            return entity;
        }

        protected override void DealReturnDTOAfterInsert(VipFenxiaoTichengDetailDTO dto, t_vip_fa_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            // The number generated in CreateNewMaster is returned so the caller can find the saved
            // plan.
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }

        /// <summary>
        /// 根据操作员信息及现存实体创建一个新的审核实体
        /// </summary>
        /// <param name="master">现有实体</param>
        /// <param name="operId">当前操作员</param>
        /// <returns>审核的新实体</returns>
        public virtual t_vip_fa_plan_master CreateApproveMaster(t_vip_fa_plan_master master, string operId)
        {
            if (master == null)
            {
                return null;
            }
            // Changes the passed entity in place and returns the same instance, recording who
            // approved it and when.
            master.approve_flag = "1";
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// 根据操作员信息及现存实体创建一个新的终止实体
        /// </summary>
        /// <param name="master">现存实体</param>
        /// <param name="operId">当前操作员</param>
        /// <returns>终止的新实体</returns>
        public virtual t_vip_fa_plan_master CreateStopMaster(t_vip_fa_plan_master master, string operId)
        {
            if (master == null)
            {
                return null;
            }
            // Changes the passed entity in place, marks it stopped ("2") and records who stopped
            // it and when.
            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }

        protected override t_vip_fa_plan_master CreateEntity(VipFenxiaoTichengDetailDTO dto ,string operId)
        {
            // Returns a blank entity; nothing from the DTO or operId is copied.
            var entity = new t_vip_fa_plan_master();
            return entity;
        }

        /// <summary>
        /// 用于删除时创建实体所用
        /// </summary>
        /// <param name="dto">业务DTO</param>
        /// <returns>要删除的实体</returns>
        protected override t_vip_fa_plan_master CreateEntityForDelete(VipFenxiaoTichengDTO dto)
        {
            // Only plan_no is copied from the DTO; every other field keeps its default.
            var entity = new t_vip_fa_plan_master()
            {
                plan_no = dto.plan_no,
            };
            return entity;
        }

        #endregion
    }
}
