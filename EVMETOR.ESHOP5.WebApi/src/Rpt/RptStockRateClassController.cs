/*
 * Serves the stock rate by class report with no custom logic, passing a new
 * RptStockRateClassAppService to the shared report base.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.WebApi;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class RptStockRateClassController : BaseReportController<RptStockRateClassDTO>
    {
        public RptStockRateClassController() : base(new RptStockRateClassAppService()) { }
    }
}
