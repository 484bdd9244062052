/*
 * Builds the score-gift detail report. Each of its four report actions first appends the
 * IsVipOnly, sale_flag and sale_id values from GlobalContext.Gvar to the incoming JSON filter. It
 * then passes that same object to the matching base controller action. The added values travel
 * inside the request data, so the base implementation receives them next to the client's own
 * filter fields.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptScoreGiftDetailController : BaseReportController<RptScoreGiftDetailDTO>
    {
        /// <summary>
        /// A new service instance is built for each controller instance and handed to the base
        /// class.
        /// </summary>
        public RptScoreGiftDetailController() : base(new RptScoreGiftDetailAppService()) { }
        public override GridResponseDTO<RptScoreGiftDetailDTO> Query(JObject data)
        {
            // JObject.Add throws if the request already carries a property with this name, so a
            // client cannot override these three values. A null data object or a null Gvar also
            // throws before the base action runs.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptScoreGiftDetailDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Export(data);
        }
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
