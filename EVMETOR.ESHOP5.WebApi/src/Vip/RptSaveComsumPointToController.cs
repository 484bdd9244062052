/*
 * Exposes the base report operations for point-to rows through a RptSaveComsumPointToAppService
 * given to the base constructor, first adding IsVipOnly, sale_flag and sale_id from
 * GlobalContext.Gvar to each request. Query, QueryPrintData, Export and CreateReportSum differ
 * only in which base method receives the enlarged JObject afterward.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptSaveComsumPointToController : BaseReportController<RptSaveComsumPointToDTO>
    {
        public RptSaveComsumPointToController() : base(new RptSaveComsumPointToAppService())
        {
        }

        public override GridResponseDTO<RptSaveComsumPointToDTO> Query(JObject data)
        {
            // Newtonsoft's JObject.Add throws when the name already exists, so these properties
            // must not arrive from the client; the caller's object is altered directly rather than
            // copied.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        public override QueryListResponseDTO<RptSaveComsumPointToDTO> QueryPrintData(JObject data)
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
            // Same three fields as the other paths, added before the base summary is requested.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
