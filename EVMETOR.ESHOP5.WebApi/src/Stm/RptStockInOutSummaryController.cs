/*
 * Serves the RptStockInOutSummaryDTO report through the plain base report controller, handing it a
 * new RptStockInOutSummaryAppService on construction.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain;
using System.Web;
using EVMETOR.ESHOP5.Domain.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptStockInOutSummaryController : BaseReportController<RptStockInOutSummaryDTO>
    {
        public RptStockInOutSummaryController()
            : base(new RptStockInOutSummaryAppService())
        {

        }
    }
}
