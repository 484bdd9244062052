using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Area sales report grouped by big class; all endpoints come from BaseReportController
    /// unchanged.
    /// </summary>
    public class RptAreaSaleQueryBigClassController : BaseReportController<RptAreaSaleQueryBigClassDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptAreaSaleQueryBigClassController"/> class. 
        /// </summary> 
        public RptAreaSaleQueryBigClassController() : base(new RptAreaSaleQueryBigClassAppService())
        { }

    }
}
