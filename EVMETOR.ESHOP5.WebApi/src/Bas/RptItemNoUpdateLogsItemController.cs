/*
 * Declares two report controllers that share RptItemNoUpdateLogsItemDTO as their row type but bind
 * different app services, so the same row shape is served from the item and supplier-customer log
 * sources.
 */
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class RptItemNoUpdateLogsItemController : BaseReportController<RptItemNoUpdateLogsItemDTO>
    {
        public RptItemNoUpdateLogsItemController() : base(new RptItemNoUpdateLogsItemAppService()) { }
    }

    public class RptItemNoUpdateLogsSupplyCustomerController : BaseReportController<RptItemNoUpdateLogsItemDTO>
    {
        public RptItemNoUpdateLogsSupplyCustomerController() : base(new RptItemNoUpdateLogsSupplyCustomerAppService()) { }
    }
}
