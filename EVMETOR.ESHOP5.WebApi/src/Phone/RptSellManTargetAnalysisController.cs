/*
 * Phone report controller that adds the global sale and VIP settings to each query before the base
 * runs it.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptSellManTargetAnalysisController : BasePhoneReportController<RptSellManTargetAnalysisDTO>
    {
        public RptSellManTargetAnalysisController()
            : base(new RptSellManTargetAnalysisAppservice())
        {

        }


        /// <summary>
        /// Adds IsVipOnly, sale_flag and sale_id from GlobalContext.Gvar before querying.
        /// JObject.Add throws ArgumentException if the body already carries any of these names, and
        /// a null body throws as well.
        /// </summary>
        public override QueryListResponseDTO<RptSellManTargetAnalysisDTO> Query(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

    }
}
