/*
 * Serves the promotion plan execution report and adds two write actions on top of
 * BaseReportController. LoadSystemSetting extends the base settings with a flag telling the client
 * whether to show the partial-stop button. PartStop and Stop read a list from the request body and
 * call the matching RptPromotionPlanQueryAppService method once per entry, passing the current
 * operator, branch and trade type from the base controller. They fold the per-plan results into
 * one StopResponseDTO, and any exception becomes success=false carrying the exception message
 * instead of propagating to the caller.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Prc;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Domain.Prc.Contract;
using EVMETOR.ESHOP5.Domain.Prc.Implement;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.Common;

namespace EVMETOR.ESHOP5.WebApi.Prc
{
    /// <summary>
    /// 优惠方案执行情况查询
    /// </summary>
    public class RptPromotionPlanQueryController : BaseReportController<RptPromotionPlanQueryDTO>
    {
        public RptPromotionPlanQueryController() : base(new RptPromotionPlanQueryAppService()) { }

        /// <summary>
        /// 优惠方案查询报表服务对象
        /// </summary>
        protected RptPromotionPlanQueryAppService RptAS { get { return (RptPromotionPlanQueryAppService)ReportAS; } }

        /// <summary>
        /// 加载系统设置
        /// </summary>
        [HttpPost]
        public override JObject LoadSystemSetting(JObject data)
        {
            var rtnData = base.LoadSystemSetting(data);

            //是否显示部分停用按钮
            if (rtnData.Property("isPartStopBtnShow") == null)
            {
                // The flag is only looked up when the base result lacks it, because JObject.Add
                // would throw on a duplicate property name.
                ISysSettingService srrv = new SysSettingService();
                // ShowSysVarId reads the system variable rpt_ShowPartStopBtn, and its result is
                // added to the settings as returned.
                var isPartStopBtnShow = srrv.ShowSysVarId("rpt_ShowPartStopBtn");
                rtnData.Add(new JProperty("isPartStopBtnShow", isPartStopBtnShow));
            }

            return rtnData;
        }

        #region 部分停用方案商品
        /// <summary>
        /// 部分停用方案商品
        /// </summary>
        [HttpPost]
        public StopResponseDTO<PromotionPlanItemDetailDTO> PartStop([FromBody] JObject data)
        {
            StopResponseDTO<PromotionPlanItemDetailDTO> dto = new StopResponseDTO<PromotionPlanItemDetailDTO>();
            try
            {
                #region 参数校验
                // A missing body or a missing plans property ends the call early with
                // success=false and a message naming the absent parameter.
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format("参数变量【{0}】不能为空值，请确认！", "data");
                    return dto;
                }

                if (data["plans"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format("参数变量【{0}】不能为空值，请确认！", "plans");
                    return dto;
                }
                #endregion

                // Each entry carries a plan number, a range flag and the items to stop; an
                // explicit JSON null for plans passes the check above as a JValue and converts to
                // a null list here.
                List<PromotionPlanPartStopRequestDTO> plans = data["plans"].ToObject<List<PromotionPlanPartStopRequestDTO>>();
                string strRetMsg = "";
                // success starts true and is only cleared by a failing plan, so a null or empty
                // list reports success with no message.
                dto.success = true;
                if (plans != null && plans.Count > 0)
                {
                    // Every plan is attempted even after one fails; each failure message is
                    // appended to the previous ones with no separator, while successful plans add
                    // nothing.
                    for (int i = 0; i < plans.Count; i++)
                    {
                        bool bol = RptAS.PartStop(plans[i].plan_no, plans[i].range_flag, plans[i].items,
                            CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, out strRetMsg);
                        if (!bol)
                        {
                            dto.success = false;
                            dto.message = dto.message + strRetMsg;
                        }
                    }
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }
        #endregion

        #region 停用方案
        /// <summary>
        /// 停用方案
        /// </summary>
        [HttpPost]
        public StopResponseDTO<PromotionPlanItemDetailDTO> Stop([FromBody] JObject data)
        {
            StopResponseDTO<PromotionPlanItemDetailDTO> dto = new StopResponseDTO<PromotionPlanItemDetailDTO>();
            try
            {
                #region 参数校验
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format("参数变量【{0}】不能为空值，请确认！", "data");
                    return dto;
                }

                // Same early exit as PartStop, naming planNos when it is absent.
                if (data["planNos"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format("参数变量【{0}】不能为空值，请确认！", "planNos");
                    return dto;
                }
                #endregion

                // planNos is a flat list of plan numbers; unlike PartStop, the area login flag and
                // current area number are also passed to the service.
                List<string> planNos = data["planNos"].ToObject<List<string>>();
                string strRetMsg = "";  
                dto.success = true;
                if (planNos != null && planNos.Count > 0)
                {
                    for (int i = 0; i < planNos.Count; i++)
                    {
                        bool bol = RptAS.Stop(planNos[i], IsAreaLogin,
                            CurrentOperId, CurrentAreaNo, CurrentBranchNo, CurrentBranchTradeType, out strRetMsg);

                        // message is overwritten on each pass, so after the loop it holds only the
                        // last plan's message, successful or not, while success is false if any
                        // plan failed.
                        dto.message = strRetMsg;
                        if (!bol)
                        {
                            dto.success = false;
                        }
                    }
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }

        #endregion
    }
}
