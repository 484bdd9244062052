/*
 * Binds RptProfitAnalysisItemDTO to BaseGroupReportController; the parameterless constructor
 * builds a new RptProfitAnalysisItemAppService, while the second accepts an existing instance from
 * the caller and hands it to the base as given.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptProfitAnalysisItemController : BaseGroupReportController<RptProfitAnalysisItemDTO>
    {
        public RptProfitAnalysisItemController()
            : base(new RptProfitAnalysisItemAppService())
        {
        }

        /// <summary>
        /// 为通用报表框架提供具体的报表应用服务
        /// </summary>
        /// <param name="appService"></param>
        public RptProfitAnalysisItemController(RptProfitAnalysisItemAppService appService)
            : base(appService)
        {
        }
    }
}
