/*
 * Ties RptStockPriceBrandDTO to BaseReportController with a new RptStockPriceBrandAppService. All
 * other behavior is inherited.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class RptStockPriceBrandController : BaseReportController<RptStockPriceBrandDTO>
    {
        public RptStockPriceBrandController()
            : base(new RptStockPriceBrandAppService())
        {

        }
    }
}
