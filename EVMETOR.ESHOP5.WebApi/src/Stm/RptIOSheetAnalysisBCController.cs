/*
 * Serves the IO sheet analysis BC report, and adds to the base's system settings an item_batch
 * value read from its own app service.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptIOSheetAnalysisBCController : BaseReportController<RptIOSheetAnalysisBCDTO>
    {
        public RptIOSheetAnalysisBCController() : base(new RptIOSheetAnalysisBCAppService()) { }

        /// <summary>
        /// Typed view of the base's ReportAS. The cast holds because the only constructor passes
        /// this app service type.
        /// </summary>
        public RptIOSheetAnalysisBCAppService rptAs
        {
            get { return (RptIOSheetAnalysisBCAppService)ReportAS; }
        }


        protected override void BuildSystemSetting(JObject setting)
        {
            // Base settings are written first. Adding item_batch afterwards throws if the base has
            // already written that key.
            base.BuildSystemSetting(setting);
            string item_batch = rptAs.getsetting();
            setting.Add("item_batch", item_batch);
        }
    }
}
