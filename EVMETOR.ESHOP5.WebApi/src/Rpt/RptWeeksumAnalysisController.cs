/*
 * Serves the weekly sales summary analysis report and adds the week settle day, read from its app
 * service, to the base settings.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rpt;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 销售汇总周报分析
    /// </summary>
    public class RptWeeksumAnalysisController : BaseReportController<RptWeeksumAnalysisDTO>
    {
        public RptWeeksumAnalysisController() : base(new RptWeeksumAnalysisAppService()) { }
        /// <summary>
        /// Gives a typed view of BaseAS. The cast holds because the only constructor passes a
        /// RptWeeksumAnalysisAppService.
        /// </summary>
        public RptWeeksumAnalysisAppService RptAs
        {
            get
            {
                return (RptWeeksumAnalysisAppService)BaseAS;
            }
        }
        /// <summary>
        /// Keeps the base settings and appends WeekSettleDay. Add throws if that name is already
        /// present.
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            base.BuildSystemSetting(setting);
            setting.Add(new JProperty("WeekSettleDay", RptAs.WeekSettleDay));
        }
    }
}
