/*
 * Runs the shared report query after adding three global context values to the request parameters.
 */
using EVMETOR.ESHOP5.Application.Phone;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptSaleManCreateVipAnalysisController : BasePhoneReportController<RptSaleManCreateVipAnalysisDTO>
    {
        public RptSaleManCreateVipAnalysisController()
            : base(new RptSaleManCreateVipAnalysisAppservice())
        {
        }

        public override QueryListResponseDTO<RptSaleManCreateVipAnalysisDTO> Query(JObject data)
        {
            // JObject.Add throws if the property already exists, so clients must not send
            // IsVipOnly, sale_flag or sale_id themselves. A null body also throws here.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.Query(data);
        }
    }
}
