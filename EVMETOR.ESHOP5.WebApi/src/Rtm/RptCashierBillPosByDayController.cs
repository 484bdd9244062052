/*
 * Serves the day-shift cashier statistics report by giving the base report controller a new
 * RptCashierBillPosByDayAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 班次收银统计（日班）
    /// </summary>
    public class RptCashierBillPosByDayController : BaseReportController<RptCashierBillPosByDayDTO>
    {
        public RptCashierBillPosByDayController() : base(new RptCashierBillPosByDayAppService()) { }
    }
}
