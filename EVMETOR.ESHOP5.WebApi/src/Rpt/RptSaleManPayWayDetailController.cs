using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Salesperson payment-way detail; it is served by RptItemSaleManWayDetailAppService.
    /// </summary>
    public class RptSaleManPayWayDetailController : BaseReportController<RptSaleManPayWayDetailDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptSaleManPayWayDetailController"/> class. 
        /// </summary> 
        public RptSaleManPayWayDetailController() : base(new RptItemSaleManWayDetailAppService())
        { }

    }
}
