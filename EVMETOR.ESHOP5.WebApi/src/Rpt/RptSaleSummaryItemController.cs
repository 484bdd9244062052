/*
 * Binds RptSaleSummaryItemDTO to BaseReportController. The parameterless constructor builds a new
 * RptSaleSummaryItemAppService, and the second constructor forwards an instance supplied by the
 * caller to the base unchanged.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class RptSaleSummaryItemController : BaseReportController<RptSaleSummaryItemDTO>
    {
        public RptSaleSummaryItemController()
            : base(new RptSaleSummaryItemAppService())
        {

        }

        public RptSaleSummaryItemController(RptSaleSummaryItemAppService appService)
            : base(appService)
        { }
    }
}
