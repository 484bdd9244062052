/*
 * Connects RptWhSalePriceBrandDTO to BaseReportController using a new
 * RptWhSalePriceBrandAppService. Everything beyond construction is inherited.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptWhSalePriceBrandController : BaseReportController<RptWhSalePriceBrandDTO>
    {
        public RptWhSalePriceBrandController()
            : base(new RptWhSalePriceBrandAppService())
        {

        }
    }
}
