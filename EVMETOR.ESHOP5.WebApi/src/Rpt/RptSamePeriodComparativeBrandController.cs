/*
 * Hands a new RptSamePeriodComparativeBrandAppService to BaseReportController for
 * RptSamePeriodComparativeBrandDTO. The constructor is the only declared member.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptSamePeriodComparativeBrandController : BaseReportController<RptSamePeriodComparativeBrandDTO>
    {
        public RptSamePeriodComparativeBrandController()
            :base(new RptSamePeriodComparativeBrandAppService())
        {

        }
    }
}
