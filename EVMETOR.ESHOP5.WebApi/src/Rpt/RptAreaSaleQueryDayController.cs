using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Area sales report by day; all endpoints come from BaseReportController with this service.
    /// </summary>
    public class RptAreaSaleQueryDayController : BaseReportController<RptAreaSaleQueryDayDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptAreaSaleQueryDayController"/> class. 
        /// </summary> 
        public RptAreaSaleQueryDayController() : base(new RptAreaSaleQueryDayAppService())
        { }

    }
}
