/*
 * Serves the cashier history report by giving the base report controller a new
 * RptPayFlowTradeHisAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 收银历史
    /// </summary>
    public class RptPayFlowTradeHisController : BaseReportController<RptPayFlowTradeHisDTO>
    {
        public RptPayFlowTradeHisController() : base(new RptPayFlowTradeHisAppService()) { }
    }
}
