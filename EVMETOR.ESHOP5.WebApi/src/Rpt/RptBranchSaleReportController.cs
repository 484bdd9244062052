using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Branch sales report; all endpoints come from BaseReportController with this service.
    /// </summary>
    public class RptBranchSaleReportController : BaseReportController<RptBranchSaleReportDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptBranchSaleReportController"/> class. 
        /// </summary> 
        public RptBranchSaleReportController() : base(new RptBranchSaleReportAppService())
        { }

    }
}
