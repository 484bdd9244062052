/*
 * Serves the base report endpoints for RptSaveComsumSaveHisDTO rows through a
 * RptSaveComsumSaveHisAppService, adding no request fields.
 */
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptSaveComsumSaveHisController : BaseReportController<RptSaveComsumSaveHisDTO>
    {
        public RptSaveComsumSaveHisController() : base(new RptSaveComsumSaveHisAppService())
        {
        }
    }
}
