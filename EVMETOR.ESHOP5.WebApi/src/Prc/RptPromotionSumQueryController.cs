/*
 * Serves the marketing activity summary report; BaseReportController supplies all actions over a
 * new RptPromotionSumQueryAppService.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Prc;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Prc
{
    /// <summary>
    /// 营销活动汇总表
    /// </summary>
    public class RptPromotionSumQueryController : BaseReportController<RptPromotionSumQueryDTO>
    {
        public RptPromotionSumQueryController() : base(new RptPromotionSumQueryAppService()) { }

    }
}
