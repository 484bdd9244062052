/*
 * Serves the item sales analysis (detail summary) report through the non-group report controller
 * base, with a service either created here or supplied by the caller.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 商品销售分析(明细汇总)
    /// </summary>
    public class RptSaleAnalysisItemNoGroupController : BaseReportController<RptSaleAnalysisItemDTO>
    {
        public RptSaleAnalysisItemNoGroupController() : base(new RptSaleAnalysisItemNoGroupAppService()) { }

        /// <summary>
        /// Lets a caller supply an existing service instance instead of creating a new one.
        /// </summary>
        public RptSaleAnalysisItemNoGroupController(RptSaleAnalysisItemNoGroupAppService appService) : base(appService) { }
    }
}
