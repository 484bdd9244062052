/*
 * Serves the yearly per-salesperson sales target achievement report and adds the multi_warehouse
 * system value to the settings it builds.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rpt;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    ///<summary>
    /// 年营业员销售任务达成统计
    ///</summary>
    public class RptTargetSellManYearController : BaseReportController<RptTargetSellManYearDTO>
    {
        public RptTargetSellManYearController() : base(new RptTargetSellManYearAppService()) { }

        /// <summary>
        /// Builds the base settings first and then appends multi_warehouse. JObject.Add throws if
        /// the base has already written that name.
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            base.BuildSystemSetting(setting);
            setting.Add(new JProperty("multi_warehouse", BaseAS.GetSystemValByVarId("multi_warehouse")));
        }
    }
}
