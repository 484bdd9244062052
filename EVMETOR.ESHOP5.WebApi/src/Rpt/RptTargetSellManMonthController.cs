/*
 * Serves the monthly per-salesperson sales target achievement report by giving the shared report
 * controller base a new RptTargetSellManMonthAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rpt;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    ///<summary>
    /// 月营业员销售任务达成统计
    ///</summary>
    public class RptTargetSellManMonthController : BaseReportController<RptTargetSellManMonthDTO>
    {
        public RptTargetSellManMonthController() : base(new RptTargetSellManMonthAppService()) { }
    }
}
