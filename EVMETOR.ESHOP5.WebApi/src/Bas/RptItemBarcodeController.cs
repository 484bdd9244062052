/*
 * Binds the inherited report endpoints to RptItemBarcodeAppService, with RptItemBarcodeDTO as the
 * row type, and adds no members of its own.
 */
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Bas;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    /// <summary>
    /// 商品条码变更查询
    /// </summary>
    public class RptItemBarcodeController : BaseReportController<RptItemBarcodeDTO>
    {
        public RptItemBarcodeController() : base(new RptItemBarcodeAppService()) { }
    }
}
