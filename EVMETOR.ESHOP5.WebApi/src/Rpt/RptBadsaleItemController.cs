using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Slow-selling item report; shares its DTO with RptBadSaleItemWhController.
    /// </summary>
    public class RptBadsaleItemController : BaseReportController<RptBadsaleItemDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptBadsaleItemController"/> class. 
        /// </summary> 
        public RptBadsaleItemController() : base(new RptBadsaleItemAppService())
        { }
    }
}
