/*
 * Binds the inherited report endpoints to RptItemNoUpdateLogsBarcodeAppService; the row type is
 * RptItemNoUpdateLogsItemDTO, the same DTO used by the item update log controllers.
 */
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Bas;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    /// <summary>
    /// 商品条码修改日志
    /// </summary>
    public class RptItemNoUpdateLogsBarcodeController : BaseReportController<RptItemNoUpdateLogsItemDTO>
    {
        public RptItemNoUpdateLogsBarcodeController() : base(new RptItemNoUpdateLogsBarcodeAppService()) { }
    }
}
