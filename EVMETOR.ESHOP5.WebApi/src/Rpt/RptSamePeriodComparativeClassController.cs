/*
 * Hands a new RptSamePeriodComparativeClassAppService to BaseReportController for
 * RptSamePeriodComparativeClassDTO. The constructor is the only declared member.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptSamePeriodComparativeClassController : BaseReportController<RptSamePeriodComparativeClassDTO>
    {
        public RptSamePeriodComparativeClassController():
            base(new RptSamePeriodComparativeClassAppService())
        {

        }
    }
}
