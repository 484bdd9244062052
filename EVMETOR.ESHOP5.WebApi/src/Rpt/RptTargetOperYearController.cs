/*
 * Serves the yearly per-store sales target achievement report by giving the shared report
 * controller base a new RptTargetOperYearAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rpt;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    ///<summary>
    /// 年门店销售任务达成统计
    ///</summary>
    public class RptTargetOperYearController : BaseReportController<RptTargetOperYearDTO>
    {
        public RptTargetOperYearController() : base(new RptTargetOperYearAppService()) { }
    }
}
