/*
 * Maintains evaluation plans: a t_vip_pj_plan_master row holds the plan's date range, member type,
 * point and amount rewards and a coupon flag, and t_vip_pj_plan_cert rows hold its coupon lines.
 * approve_flag drives the plan's life. CreateNewMaster starts a plan as 未审批 and takes its number
 * from the sheet-number service. CreateApproveMaster moves it to 已审核, and ValidateBeforeApprove
 * accepts only 未审批. CreateStopMaster moves it to 已终止, which ValidateBeforeStop allows from any
 * other state, and deletion is refused once a plan is 已审核 or 已终止. The insert and modify hooks
 * stamp the operator and the time.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员评价抽奖方案维护
    /// </summary>
    public partial class PJPlanAppService : BaseInfoAppService<PJPlanDTO, PJPlanDetailDTO, t_vip_pj_plan_master>
    {
        /// <summary>
        /// 系参服务
        /// </summary>
        protected ISysSettingService _sysSetSrv;
        /// <summary>
        /// 操作人权限检查
        /// </summary>
        private IOperGrantService _operGrant;
        /// <summary>
        /// 系统单号
        /// </summary>
        protected ISheetNoService _sheetNoSrv;
        /// <summary>
        /// 构造函数
        /// </summary>
        public PJPlanAppService()
        {
            // All three services are created directly in the constructor, so each instance of this
            // service gets its own copies.
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
        }


        #region 业务方法

        /// <summary>
        /// This returns an entity with no fields set. The field copying for a new plan is done in
        /// CreateNewMaster.
        /// </summary>
        protected override t_vip_pj_plan_master CreateEntity(PJPlanDetailDTO dto, string operId)
        {
            return new t_vip_pj_plan_master();
        }

        protected override void BeforeModify(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            // The stamps are set after the base call, so they take precedence over anything the
            // base sets on oper_date and oper_man.
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_man = operId;
        }

        protected override Expression<Func<PJPlanDTO, object>> CreateDefaultOrderByExpression()
        {
            // Lists default to ascending plan number order when no sort is given.
            Expression<Func<PJPlanDTO, object>> expression = t => t.plan_no;
            return expression;
        }

        /// <summary>
        /// Only plans that are neither 已审核 nor 已终止 can be deleted, which in practice means plans
        /// that have not yet been approved.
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

        /// <summary>
        /// 单据审核前验证
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected bool ValidateBeforeApprove(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Approval needs exactly 未审批. This blocks approving twice and blocks approving a plan
            // that has been stopped.
            if (entity.approve_flag != pj_approve_flag.未审批)
            {
                message = "单据状态不符合审核条件，请检查！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 单据终止审核前验证
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected bool ValidateBeforeStop(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Only an already-stopped plan is rejected here, so a plan can be stopped whether or
            // not it has been approved.
            if (entity.approve_flag == pj_approve_flag.已终止)
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }
            return true;
        }

        #endregion
        /// <summary>
        /// A null DTO yields null. Otherwise the copy starts in 未审批, the only state
        /// ValidateBeforeApprove accepts, and plan_no is requested from the sheet-number service
        /// with "PJ" and the login branch number.
        /// </summary>
        public virtual t_vip_pj_plan_master CreateNewMaster(PJPlanDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_vip_pj_plan_master master = new t_vip_pj_plan_master()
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
                approve_flag = pj_approve_flag.未审批,
                plan_no = _sheetNoSrv.GetSheetNo("PJ", branchNo),
                oper_date = DateTime.Now
            };

            return master;
        }

        /// <summary>
        /// The generated plan_no and the stamped oper_date exist only on the entity, so they are
        /// copied back so that the caller's DTO shows the saved values.
        /// </summary>
        protected override void DealReturnDTOAfterInsert(PJPlanDetailDTO dto, t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_name = operName;
            dto.oper_date = entity.oper_date;
        }

        /// <summary>
        /// This copies the editable fields plus plan_no from the DTO and refreshes oper_date.
        /// oper_man, approve_flag and the confirm and stop fields are left unset on this new
        /// object.
        /// </summary>
        public virtual t_vip_pj_plan_master CreateUpdateMaster(PJPlanDetailDTO dto)
        {
            if (dto == null)
            {
                return null;
            }

            t_vip_pj_plan_master master = new t_vip_pj_plan_master()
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
                plan_no = dto.plan_no,
            };

            return master;
        }


        /// <summary>
        /// The passed-in master is changed in place and returned as the same instance. A null
        /// master returns null.
        /// </summary>
        public t_vip_pj_plan_master CreateApproveMaster(t_vip_pj_plan_master master, string operId)
        {
            if (master == null)
            {
                return null;
            }

            // The confirmer and confirm time are recorded together with the 已审核 state.
            master.approve_flag = pj_approve_flag.已审核;
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;

            return master;
        }

        /// <summary>
        /// Like approval, this changes and returns the given instance, recording the stopper and
        /// the stop time with 已终止.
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
        /// A coupon line is tied to its plan only through the plan_no argument. A null DTO returns
        /// null.
        /// </summary>
        public t_vip_pj_plan_cert CreateDetails(PJPlanDetailCodeDTO detailDto, string plan_no)
        {
            if (detailDto == null)
            {
                return null;
            }
            t_vip_pj_plan_cert detail = new t_vip_pj_plan_cert()
            {
                plan_no = plan_no,
                cert_code = detailDto.cert_code.Trim(),
                send_num = detailDto.send_num,
            };

            return detail;
        }

    }
    /// <summary>
    /// Only cert_code and send_num from this shape are stored by CreateDetails, so cert_type and
    /// cert_facevalue are display-only.
    /// </summary>
    public class PJPlanDetailCodeDTO
    {
        public string cert_code { get; set; } //领用券编码

        public string cert_type { get; set; } //券类型

        public decimal cert_facevalue { get; set; } //优惠金额(代金券)

        public int send_num { get; set; } //发行数量
    }

    public partial class PJPlanDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// 方案号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 方案名称
        /// </summary>
        public string plan_name { get; set; }
        /// <summary>
        /// 方案描述
        /// </summary>
        public string plan_memo { get; set; }
        /// <summary>
        /// 发行开始日期
        /// </summary>
        public DateTime begin_date { get; set; }
        /// <summary>
        /// 发行结束日期
        /// </summary>
        public DateTime end_date { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string vip_type { get; set; }
        /// <summary>
        /// This display name goes with vip_type; only vip_type is copied into the master.
        /// </summary>
        public string vip_type_name { get; set; }

        /// <summary>
        /// 尾数奖励积分标志
        /// </summary>
        public bool chk_acc { get; set; }
        /// <summary>
        /// 赠送积分
        /// </summary>
        public decimal send_acc { get; set; }
        /// <summary>
        /// 金额奖励储值金额标志
        /// </summary>
        public bool chk_amt { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal send_amt { get; set; }
        /// <summary>
        /// 评价为好范围领用卷
        /// </summary>
        public bool chk_cert { get; set; }

        /// <summary>
        /// 单据审核标志 0：制单 1：审核 2：终止
        /// </summary>
        public bool is_approve { get; set; }
        /// <summary>
        /// 是否终止
        /// </summary>
        public bool is_stop { get; set; }
        /// <summary>
        /// 终止日期
        /// </summary>
        public DateTime? stop_date { get; set; }
        /// <summary>
        /// 终止人
        /// </summary>
        public string stop_man { get; set; }

        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? confirm_date { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }

    }


    /// <summary>
    /// This is the list row shape, sorted by plan_no unless the caller gives another order.
    /// </summary>
    public class PJPlanDTO : BaseEntityDTO
    {
        /// <summary>
        /// 方案号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 方案名称
        /// </summary>
        public string plan_name { get; set; }
        /// <summary>
        /// 方案描述
        /// </summary>
        public string plan_memo { get; set; }
        /// <summary>
        /// 发行开始日期
        /// </summary>
        public DateTime begin_date { get; set; }
        /// <summary>
        /// 发行结束日期
        /// </summary>
        public DateTime end_date { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string vip_type_name { get; set; }
        /// <summary>
        /// 单据审核标志 0：制单 1：审核 2：终止
        /// </summary>
        public bool is_approve { get; set; }
        /// <summary>
        /// 是否终止
        /// </summary>
        public bool is_stop { get; set; }
        /// <summary>
        /// 终止日期
        /// </summary>
        public DateTime? stop_date { get; set; }
        /// <summary>
        /// 终止人
        /// </summary>
        public string stop_man_name { get; set; }
        #region 审核人
        /// <summary>
        /// 制单人
        /// </summary>
        public string oper_man { get; set; }
        /// <summary>
        /// 制单人姓名
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? confirm_date { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man_name { get; set; }
        #endregion
        public DateTime oper_date { get; set; }   //制单日期
    }
}
