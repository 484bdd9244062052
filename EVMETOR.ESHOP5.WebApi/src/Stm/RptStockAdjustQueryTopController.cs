/*
 * Ties the top-ranked stock adjustment DTO to its app service, leaving all request handling to the
 * inherited base report controller.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// Top-ranked stock adjustment report; all endpoints inherited.
    /// </summary>
    public class RptStockAdjustQueryTopController : BaseReportController<RptStockAdjustQueryTopDTO>
    {
        /// <summary>
        /// The service is created here rather than passed in, so no other instance can be supplied.
        /// </summary>
        public RptStockAdjustQueryTopController() : base(new RptStockAdjustQueryTopAppService()) { }
    }
}
