/*
 * Registers the item daily variation report controller. All of its behaviour is inherited from
 * BaseReportController over RptItemDailyVariationDTO.
 */
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Entity;
using System.Data.Common;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Only a parameterless constructor exists, so each instance creates its own
    /// RptItemDailyVariationAppService.
    /// </summary>
    public class RptItemDailyVariationController : BaseReportController<RptItemDailyVariationDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptItemDailyVariationController"/> class. 
        /// </summary> 
        public RptItemDailyVariationController() : base(new RptItemDailyVariationAppService())
        { }

    }
}
