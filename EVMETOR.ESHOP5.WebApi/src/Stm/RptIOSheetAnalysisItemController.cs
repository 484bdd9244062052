/*
 * Serves the IO sheet analysis by item report and adds to the settings built by the base
 * controller an item_batch string fetched from its app service.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptIOSheetAnalysisItemController : BaseReportController<RptIOSheetAnalysisItemDTO>
    {
        public RptIOSheetAnalysisItemController() : base(new RptIOSheetAnalysisItemAppService()) { }
        /// <summary>
        /// Casts the base's ReportAS to the concrete service, which the constructor always
        /// supplies, so that getsetting can be called.
        /// </summary>
        public RptIOSheetAnalysisItemAppService rptAs
        {
            get { return (RptIOSheetAnalysisItemAppService)ReportAS; }
        }


        protected override void BuildSystemSetting(JObject setting)
        {
            // The base must fill its settings before item_batch is appended, and a duplicate key
            // would make JObject.Add throw.
            base.BuildSystemSetting(setting);
            string item_batch = rptAs.getsetting();
            setting.Add("item_batch", item_batch);
        }
    }
}
