/*
 * Hands a new RptSamePeriodComparativeBranchAppService to BaseReportController for
 * RptSamePeriodComparativeBranchDTO. The constructor is the only declared member.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptSamePeriodComparativeBranchController : BaseReportController<RptSamePeriodComparativeBranchDTO>
    {
        public RptSamePeriodComparativeBranchController():
            base(new RptSamePeriodComparativeBranchAppService())
        { }
    }
}
