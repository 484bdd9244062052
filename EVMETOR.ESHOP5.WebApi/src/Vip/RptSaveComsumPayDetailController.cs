/*
 * Wraps the base report operations for pay-detail rows, served by a
 * RptSaveComsumPayDetailAppService passed to the base constructor, and stamps each request with
 * IsVipOnly, sale_flag and sale_id from GlobalContext.Gvar first. Because the fields are added to
 * the caller's object and that same object is forwarded, the base method sees the client's filters
 * plus these three values.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptSaveComsumPayDetailController : BaseReportController<RptSaveComsumPayDetailDTO>
    {
        public RptSaveComsumPayDetailController() : base(new RptSaveComsumPayDetailAppService())
        {
        }

        public override GridResponseDTO<RptSaveComsumPayDetailDTO> Query(JObject data)
        {
            // JObject.Add rejects a name that is already present by throwing, so a client that
            // sends IsVipOnly, sale_flag or sale_id makes this call fail instead of replacing the
            // value.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        public override QueryListResponseDTO<RptSaveComsumPayDetailDTO> QueryPrintData(JObject data)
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
            // CreateReportSum is stamped exactly like the query paths before the base summary
            // call.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
