/*
 * Serves the brand sales analysis summed by middle category, through the grouped report controller
 * base with a new RptBrandSaleAnalysisBrandClassMAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 品牌销售分析（中类别汇总）
    /// </summary>
    public class RptBrandSaleAnalysisBrandClassMController : BaseGroupReportController<RptBrandSaleAnalysisBrandClassMDTO>
    {
        public RptBrandSaleAnalysisBrandClassMController()
            : base(new RptBrandSaleAnalysisBrandClassMAppService()) {
        }
    }
}
