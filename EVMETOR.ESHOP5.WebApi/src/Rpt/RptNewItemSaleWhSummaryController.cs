/*
 * Registers a grouped report controller for new-item sale summaries. It derives from
 * BaseGroupReportController rather than BaseReportController and adds no members.
 */
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Each instance builds its own RptNewItemSaleWhSummaryAppService, and there is no constructor
    /// for supplying another service.
    /// </summary>
    public class RptNewItemSaleWhSummaryController : BaseGroupReportController<RptNewItemSaleWhSummaryDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptNewItemSaleWhSummaryController"/> class. 
        /// </summary> 
        public RptNewItemSaleWhSummaryController() : base(new RptNewItemSaleWhSummaryAppService())
        { }

    }
}
