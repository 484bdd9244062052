/*
 * Serves the RptVipMombabySpecQueryDTO report through BaseReportController, backed by a new
 * RptVipMombabySpecQueryAppService. Each of the four overrides writes IsVipOnly, sale_flag and
 * sale_id from the shared GlobalContext.Gvar into the caller's JObject. It then passes that same
 * changed object to the base method.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
	public class RptVipMombabySpecQueryController : BaseReportController<RptVipMombabySpecQueryDTO> 
	{
		public RptVipMombabySpecQueryController(): base(new RptVipMombabySpecQueryAppService())
		{
		}

		public override GridResponseDTO<RptVipMombabySpecQueryDTO> Query(JObject data)
		{
			// JObject.Add throws when the name already exists, so a request that carries any of
			// these three keys fails instead of overriding the server values.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.Query(data);
		}

		public override QueryListResponseDTO<RptVipMombabySpecQueryDTO> QueryPrintData(JObject data)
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
			// The summary build gets the same three values as the query path.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.CreateReportSum(data);
		}
	}
}
