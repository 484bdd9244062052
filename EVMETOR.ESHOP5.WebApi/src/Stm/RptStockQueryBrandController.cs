/*
 * Serves the RptStockQueryBrandDTO report through the base report controller; all query behaviour
 * comes from the base and the RptStockQueryBrandAppService created here.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESHOP5.Infrastructure;
using System.Web;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptStockQueryBrandController : BaseReportController<RptStockQueryBrandDTO>
    {
        public RptStockQueryBrandController()
            : base(new RptStockQueryBrandAppService())
        {
        }
    }
}
