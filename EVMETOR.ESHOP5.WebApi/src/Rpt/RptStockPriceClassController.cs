/*
 * Ties RptStockPriceClassDTO to BaseReportController with a new RptStockPriceClassAppService. All
 * other behavior is inherited.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptStockPriceClassController : BaseReportController<RptStockPriceClassDTO>
    {
        public RptStockPriceClassController()
            : base(new RptStockPriceClassAppService())
        {

        }
    }
}
