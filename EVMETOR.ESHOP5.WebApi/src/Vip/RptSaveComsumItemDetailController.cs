/*
 * Adds IsVipOnly, sale_flag and sale_id from GlobalContext.Gvar to every incoming request before
 * the base report logic runs, for item-detail rows served by the RptSaveComsumItemDetailAppService
 * handed to the base constructor. Query, QueryPrintData, Export and CreateReportSum repeat the
 * same three additions, so the grid, print, export and summary paths all receive identical extra
 * values.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptSaveComsumItemDetailController : BaseReportController<RptSaveComsumItemDetailDTO>
    {
        public RptSaveComsumItemDetailController() : base(new RptSaveComsumItemDetailAppService())
        {
        }

        public override GridResponseDTO<RptSaveComsumItemDetailDTO> Query(JObject data)
        {
            // The caller's JObject is changed in place, and Newtonsoft's JObject.Add throws if a
            // property of that name already exists, so a request already carrying any of these
            // keys fails rather than being overwritten.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        public override QueryListResponseDTO<RptSaveComsumItemDetailDTO> QueryPrintData(JObject data)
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
            // The summary run gets the same three values as the grid query, keeping the two
            // requests consistent.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
