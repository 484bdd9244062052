/*
 * Guards Web API actions behind the member-marketing registration check. Before an action runs,
 * `OnActionExecuting` skips the check in demo mode or when no global context exists. Otherwise it
 * asks `AccessAuthorization` whether access is allowed. If access is denied, it writes a JSON
 * failure body as the response, so the action itself never executes. `CheckVafunc` holds a
 * page-name whitelist that applies the same demo and authorization test, but only to the listed
 * pages.
 */
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 专属营销模块筛选
    /// </summary>
    public class ValueAddedActionFilter : ActionFilterAttribute
    {
        /// <summary>
        /// 增值模块
        /// </summary>
        public string ValueAdded { get; set; }

        /// <summary>
        /// 通过客户端调用服务端方法之前，先调用此方法
        /// </summary>
        /// <param name="actionContext"></param>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // The base filter runs first, before any decision about short-circuiting.
            base.OnActionExecuting(actionContext);
            // When there is no global context or it is in demo mode, the filter does nothing and
            // the action runs unrestricted.
            if (GlobalContext.Gvar == null || GlobalContext.Gvar.IsDemo) { return; }
            // The message stays empty unless the authorization check fails; the emptiness test
            // below is what decides whether the action is blocked.
            string msg = string.Empty;

            // A new `AccessAuthorization` is created and asked on every request, so the answer is
            // not cached by this filter.
            bool bResult = new AccessAuthorization().IsAccessible();
            if (!bResult)
            {
                msg = "会员营销模块未注册，功能受限，如需正常使用，请联系当地服务商进行注册购买。";
            }
            if (!string.IsNullOrEmpty(msg))
            {
                // Assigning `Response` inside `OnActionExecuting` makes Web API skip the action
                // method. The status is still 200, so clients must read `success` from the body to
                // see the denial.
                actionContext.Response = actionContext.ControllerContext.Request.CreateResponse(HttpStatusCode.OK);
                JObject result = new JObject();
                result.Add(new JProperty("message", msg));
                result.Add(new JProperty("success", false));
                // The reply has the usual grid shape with an empty `rows` array, for example
                // `{"message": "...", "success": false, "rows": []}`, so list views render nothing
                // instead of failing.
                result.Add(new JProperty("rows", new string[] { }));
                // The body is sent as UTF-8 so the Chinese message survives, with content type
                // `text/json`.
                actionContext.Response.Content = new StringContent(result.ToString(), Encoding.UTF8, "text/json");
            }

        }

        /// <summary>
        /// 检验能否使用指定的方法（主要是使用的方法和注册时的方法列表进行匹配）
        /// </summary>
        /// <param name="page"></param>
        /// <param name="msg"></param>
        private void CheckVafunc(string page, ref string msg)
        {
            // `Contains` matches page names exactly and case-sensitively. A name listed twice,
            // such as `VipMarketingInfo`, gives the same result as listing it once.
            List<string> vipList = new List<string>()
            {
                //会销计划查询
                "VipMarkPlanQuery",
                //业务员分成计划
                "SaleManPlan",
                //业务员分成计算
                "SaleManPlanCompute",
                //会销营销费用（方案台账）
                "VipMarketingInfo",
                //发票维护
                "VBSheetQuery",
                //发票登记
                "VBSheet",
                //会销方案
                "VipMarketingInfo",
                //品就有方案
                "PJPlan",
                //买赠计划
                "BSPlan",
                //业务员提成方案
                "VipFenxiaoTicheng",
                //业务员提成计算
                "VipFenxiaoTichengCompute",
                "VipBdMarketing",
                //宝贝区段设置
                "VipBabySectionSet",
                //在线会员类型初始化
                "OLVipInitMemberType",
                //零售计划设置
                "LsPlan",
                "CompleteMaterialPlan",
                "VipRepurchaseMarketing",
                //业务员销售方案
                "VipSaleManSalePlan",
                "VipMarketingGroup",
                "VipUpgradePlan",
                "DiaperSizeUpgrade",
                "MilkStageUpgrade",
                "PreMarketEffectAnalysis",
                //业务员销售计划效果
                "RptSaleManPlanAnalysis",
                "RptVBSheetResultQuery",
                "RptVipBSPlan",
                //业务员提成效果
                "RptVipFenxiaoTichengQuery",
                //领赠折扣
                "RptVipPJQuery",
                //会员画像分析
                "RptVipPortraitAnalysis",
                "RptVipLsPanEffectQuery",
                //业务员营销统计
                "RptVipSaleSummaryBySaleMan",
                //业务员会销统计
                "RptVipSaleManQuery",
                //业务员销售计划统计
                "RptVipSaleManSalePlanAnalysis",
                "RptVipDiffQuery",
                "CommunicationTemplate",
                "CommunicationPlanQuery",
                "CommunicationRegistrationQuery",
                "RptCommunicationQuery",
                "RptVipPurchaseFrequency",
                "RptVipPolicySupport",
                "RptVipNewCardSummary",
                "RptVipCustomerPriceAnalysis",
                "RptVipCommunicatePlanAnalysis",
                "RptVipCommunicatePlanRepurchaseAnalysis",
                "RptVipLoyaltyAnalysis",
                "RptVipDevelopmentTransformation",
                "RptVipNewCustomerRecruitmentAnalysis",
                "RptVipGiftCertificateUseAnalysis",
                "RptVipConsumeAnalysis",
                "RptVipRFMAnalysis",
                "RptVipNewTacticsAnalysis",
                "RptVipNewEvaluationAnalysis",
                "RptVipOverviewAnalysis",
                "RptVipPurchaseConversionAnalysis",
                "RptVipSaleSummaryBySaleMan",
                "RptVipConsumeQuery",
                "RptVipSaleProportion",
                "FaceSet"
            };

            // For pages outside the list, `msg` is left as the caller passed it.
            if (vipList.Contains(page))
            {
                bool bResult = new AccessAuthorization().IsAccessible();
                // `isDemo` starts as true, so a missing global context counts as demo and does not
                // block, matching the early return in `OnActionExecuting`.
                bool isDemo = true;
                if (GlobalContext.Gvar != null)
                {
                    isDemo = GlobalContext.Gvar.IsDemo;
                }
                // Access is blocked only when both conditions hold: not authorized and not in demo
                // mode. Only then is the caller's `msg` overwritten.
                if (!bResult && !isDemo)
                {
                    msg = "会员营销模块未注册，功能受限，如需正常使用，请联系当地经销商进行注册购买。";
                }
            }
        }

    }
}
