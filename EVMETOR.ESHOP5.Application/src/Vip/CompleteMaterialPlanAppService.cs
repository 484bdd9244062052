/*
 * Guards and applies the approval life cycle of a plan master entity. An empty or "0" approve_flag
 * means pending, "1" means approved and "2" means stopped. ValidateBeforeApprove lets only pending
 * records through and ValidateBeforeStop only approved ones; otherwise each returns false and
 * reports a fixed message through the ref argument. CreateApproveMaster and CreateStopMaster then
 * move the entity to the next state by writing the flag, the operator and the current time onto
 * the same object. Listing falls back to ordering by plan_no.
 */
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class CompleteMaterialPlanAppService : BaseInfoAppService<CompleteMaterialPlanDTO
                                                      , CompleteMaterialPlanDetailDTO
                                                      , EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master>
    {
        /// <summary>
        /// 单号生成服务
        /// </summary>
        protected ISheetNoService _sheetNoSrv;
        /// <summary>
        ///  构造默认排序的表达式目录树
        /// </summary>
        /// <returns></returns>
        protected override Expression<Func<CompleteMaterialPlanDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<CompleteMaterialPlanDTO, object>> exp = t => t.plan_no;
            return exp;
        }
        protected virtual bool ValidateBeforeApprove(EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master entity,
             string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Null and empty pass just like "0", so a freshly built record can be approved; "1" or
            // "2" fails and leaves message set.
            if (!string.IsNullOrEmpty(entity.approve_flag)
                && entity.approve_flag != "0")
            {
                message = "单据状态不符合审核条件，请检查！";
                return false;
            }

            return true;
        }

        protected virtual bool ValidateBeforeStop(EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master entity,
            string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Only an exact "1" passes; null, empty, "0" and "2" all fail, so a stopped plan
            // cannot be stopped again.
            if (entity.approve_flag != "1")
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }
            return true;
        }


        /// <summary>
        /// 根据dto生成审核待修改的主单实体
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        public virtual EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master CreateApproveMaster(EVMETOR.ESHOP5.Entity.t_vip_ws_plan_master master,
                                     string operId)
        {
            // The entity is changed in place and the same instance is returned; a null input
            // yields null rather than an exception.
            if (master == null)
            {
                return null;
            }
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
            // Once the flag is "2", both validators reject the plan, so this state is final.
            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }
        

    }
}
