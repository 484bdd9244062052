using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Area sales summary report; all endpoints come from BaseReportController with this service.
    /// </summary>
    public class RptAreaSaleQuerySumController : BaseReportController<RptAreaSaleQuerySumDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptAreaSaleQuerySumController"/> class. 
        /// </summary> 
        public RptAreaSaleQuerySumController() : base(new RptAreaSaleQuerySumAppService())
        { }
    }
}
