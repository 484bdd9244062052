/*
 * Hands a new RptSalePriceBrandAppService to BaseReportController for RptSalePriceBrandDTO. The
 * class has no other members, so its behavior is entirely inherited.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptSalePriceBrandController : BaseReportController<RptSalePriceBrandDTO>
    {
        public RptSalePriceBrandController()
            : base(new RptSalePriceBrandAppService())
        {

        }
    }
}
