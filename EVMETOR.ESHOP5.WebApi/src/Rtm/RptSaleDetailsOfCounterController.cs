/*
 * Serves the counter comparison sales detail report by giving the base report controller a new
 * RptSaleDetailsOfCounterAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 柜比销售明细
    /// </summary>
    public class RptSaleDetailsOfCounterController : BaseReportController<RptSaleDetailsOfCounterDTO>
    {
        public RptSaleDetailsOfCounterController() : base(new RptSaleDetailsOfCounterAppService()) {}
    }
}
