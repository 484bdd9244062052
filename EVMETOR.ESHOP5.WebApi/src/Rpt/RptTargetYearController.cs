/*
 * Serves the yearly sales target achievement report by pairing a new RptTargetYearAppService with
 * the base report controller typed on RptTargetMonthDTO.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rpt;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    ///<summary>
    ///年销售任务达成统计
    ///</summary>
    public class RptTargetYearController : BaseReportController<RptTargetMonthDTO>
    {
        public RptTargetYearController() : base(new RptTargetYearAppService()) { }
    }
}
