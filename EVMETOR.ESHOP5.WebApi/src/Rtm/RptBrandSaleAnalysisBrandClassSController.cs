/*
 * Serves the brand sales analysis summed by small category, through the grouped report controller
 * base with a new RptBrandSaleAnalysisBrandClassSAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 品牌销售分析（小类别汇总）
    /// </summary>
    public class RptBrandSaleAnalysisBrandClassSController : BaseGroupReportController<RptBrandSaleAnalysisBrandClassSDTO>
    {
        public RptBrandSaleAnalysisBrandClassSController()
            : base(new RptBrandSaleAnalysisBrandClassSAppService()) {
        }
    }
}
