/*
 * Serves the monthly sales target achievement report by giving the shared report controller base a
 * new RptTargetMonthAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rpt;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    ///<summary>
    /// 月销售任务达成统计
    ///</summary>
    public class RptTargetMonthController : BaseReportController<RptTargetMonthDTO>
    {
        public RptTargetMonthController() : base(new RptTargetMonthAppService()) { }
    }
}
