using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Salesperson payment-way summary; all endpoints come from BaseReportController with this
    /// service.
    /// </summary>
    public class RptSaleManPayWaySumController : BaseReportController<RptSaleManPayWaySumDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptSaleManPayWaySumController"/> class. 
        /// </summary> 
        public RptSaleManPayWaySumController() : base(new RptSaleManPayWaySumAppService())
        { }

    }
}
