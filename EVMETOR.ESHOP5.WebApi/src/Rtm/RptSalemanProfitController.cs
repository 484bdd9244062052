/*
 * Serves the salesperson gross profit report by giving the base report controller a new
 * RptSalemanProfitAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 营业员毛利
    /// </summary>
    public class RptSalemanProfitController : BaseReportController<RptSalemanProfitDTO>
    {
        public RptSalemanProfitController() : base(new RptSalemanProfitAppService()) { }
    }
}
