using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Customer slow-selling report; all endpoints come from BaseReportController with this
    /// service.
    /// </summary>
    public class RptCustBadSaleController : BaseReportController<RptCustBadSaleDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptCustBadSaleController"/> class. 
        /// </summary> 
        public RptCustBadSaleController() : base(new RptCustBadSaleAppService())
        { }

    }
}
