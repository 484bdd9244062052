/*
 * Stamps sale-detail report requests with IsVipOnly, sale_flag and sale_id from
 * GlobalContext.Gvar, then hands them to the base report controller, which holds a
 * RptSaveComsumSaleDetailAppService created in the constructor. Every one of the four overrides
 * mutates the incoming JObject before delegating, so grid, print, export and summary requests
 * carry identical extra values read at the moment of the call.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptSaveComsumSaleDetailController : BaseReportController<RptSaveComsumSaleDetailDTO>
    {
        public RptSaveComsumSaleDetailController() : base(new RptSaveComsumSaleDetailAppService())
        {
        }

        public override GridResponseDTO<RptSaveComsumSaleDetailDTO> Query(JObject data)
        {
            // Add throws if a property with the same name is already on the object, so a request
            // that includes any of these three keys fails rather than being overwritten.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        public override QueryListResponseDTO<RptSaveComsumSaleDetailDTO> QueryPrintData(JObject data)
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

            // The summary is requested only after the three fields have been added to data.
            return base.CreateReportSum(data);
        }
    }
}
