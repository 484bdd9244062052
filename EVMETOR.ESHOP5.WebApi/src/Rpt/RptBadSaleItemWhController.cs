using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Warehouse slow-selling items; it reuses RptBadsaleItemDTO but queries through its own
    /// service.
    /// </summary>
    public class RptBadSaleItemWhController : BaseReportController<RptBadsaleItemDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptBadSaleItemWhController"/> class. 
        /// </summary> 
        public RptBadSaleItemWhController() : base(new RptBadSaleItemWhAppService())
        { }

    }
}
