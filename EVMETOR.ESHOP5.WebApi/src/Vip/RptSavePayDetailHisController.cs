/*
 * Serves base report endpoints for RptSavePayDetailHisDTO rows via its own
 * RptSavePayDetailHisAppService, unchanged.
 */
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptSavePayDetailHisController : BaseReportController<RptSavePayDetailHisDTO>
    {
        public RptSavePayDetailHisController() : base(new RptSavePayDetailHisAppService())
        {
        }
    }
}
