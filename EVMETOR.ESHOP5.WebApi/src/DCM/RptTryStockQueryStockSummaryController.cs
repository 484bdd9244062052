using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Trial-stock summary report that also sends a stock-visibility setting to the client.
    /// </summary>
    public class RptTryStockQueryStockSummaryController : BaseReportController<RptTryStockQueryStockSummaryDTO>
    {
        public RptTryStockQueryStockSummaryController()
            : base(new RptTryStockQueryStockSummaryAppService())
        {
        }

        /// <summary>
        /// The cast holds because the constructor always passes this service type.
        /// </summary>
        public RptTryStockQueryStockSummaryAppService StockAS
        {
            get { return (RptTryStockQueryStockSummaryAppService)this.ReportAS; }
        }

        /// <summary>
        /// Adds the LookOtherStock flag from the app service to the settings sent with the report.
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            setting.Add(new JProperty("LookOtherStock", this.StockAS.LookOtherStock));
        }
    }
}
