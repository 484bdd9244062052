/*
 * Serves the own-item stocktake query for defective items by giving the base report controller a
 * new RptSaleBaseFlagItemBadSnAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 自有商品盘点查询（次品）
    /// </summary>
    public class RptSaleBaseFlagItemBadSnController : BaseReportController<RptSaleBaseFlagItemBadSnDTO>
    {
        public RptSaleBaseFlagItemBadSnController() : base(new RptSaleBaseFlagItemBadSnAppService()) { }
    }
}
