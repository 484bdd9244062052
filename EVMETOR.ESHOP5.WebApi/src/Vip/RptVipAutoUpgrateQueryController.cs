/*
 * Backs the automatic upgrade report. Every one of its four report actions adds IsVipOnly,
 * sale_flag and sale_id from GlobalContext.Gvar to the client's JSON. It then forwards that same
 * object to the base action. The base controller was constructed with an
 * RptVipAutoUpgrateQueryAppService, and all querying, printing, exporting and sum creation happens
 * there.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipAutoUpgrateQueryController : BaseReportController<RptVipAutoUpgrateQueryDTO>
    {
        public RptVipAutoUpgrateQueryController() : base(new RptVipAutoUpgrateQueryAppService()) { }
        public override GridResponseDTO<RptVipAutoUpgrateQueryDTO> Query(JObject data)
        {
            // If the posted JSON already contains IsVipOnly, sale_flag or sale_id, JObject.Add
            // throws an ArgumentException. Gvar is not null-checked, so an absent Gvar also throws
            // at this point.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipAutoUpgrateQueryDTO> QueryPrintData(JObject data)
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
