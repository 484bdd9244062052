/*
 * Serves the monthly per-store sales target achievement report by giving the shared report
 * controller base a new RptTargetOperMonthAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rpt;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    ///<summary>
    /// 月门店销售任务达成统计
    ///</summary>
    public class RptTargetOperMonthController : BaseReportController<RptTargetOperMonthDTO>
    {
        public RptTargetOperMonthController() : base(new RptTargetOperMonthAppService()) { }
    }
}
