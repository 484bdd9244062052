using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 小类销售分析（按品牌分组）
    /// </summary>
    public class RptSaleAnalysisSmallClassGroupController : BaseGroupReportController<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// Binds the brand-grouped small-class app service to the grouped base endpoints.
        /// </summary>
        public RptSaleAnalysisSmallClassGroupController() : base(new RptSaleAnalysisSmallClassGroupAppService()) { }
    }
}
