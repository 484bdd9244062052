/*
 * Binds RptGoodSalesProfitDTO to BaseReportController through a new RptGoodSalesProfitAppService.
 * The constructor is the only member the class declares.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptGoodSalesProfitController : BaseReportController<RptGoodSalesProfitDTO>
    {
        public RptGoodSalesProfitController()
            : base(new RptGoodSalesProfitAppService())
        {

        }
    }
}
