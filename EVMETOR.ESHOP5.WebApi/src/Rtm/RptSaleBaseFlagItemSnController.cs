/*
 * Serves the own-item stocktake query for items on sale by giving the base report controller a new
 * RptSaleBaseFlagItemSnAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 自有商品盘点查询（在售）
    /// </summary>
    public class RptSaleBaseFlagItemSnController : BaseReportController<RptSaleBaseFlagItemSnDTO>
    {
        public RptSaleBaseFlagItemSnController()
            : base(new RptSaleBaseFlagItemSnAppService())
        { }
    }
}
