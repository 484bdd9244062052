/*
 * Web API controller for ChartSellManTargetAnalysisDTO reports that stamps GlobalContext.Gvar
 * filter values into each POSTed query before the base Query runs.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class ChartSellManTargetAnalysisController : BasePhoneReportController<ChartSellManTargetAnalysisDTO>
    {
        public ChartSellManTargetAnalysisController() : base(new ChartSellManTargetAnalysisAppService())
        {

        }
        [HttpPost]
        public override QueryListResponseDTO<ChartSellManTargetAnalysisDTO> Query(JObject data)
        {
            // JObject.Add throws when the request already carries a property of that name, so
            // clients cannot supply these three themselves.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
    }
}
