/*
 * Provides the RptVipPreBirthQueryDTO report by deferring to BaseReportController with a new
 * RptVipPreBirthQueryAppService. All four overrides follow one pattern: they add IsVipOnly,
 * sale_flag and sale_id from the shared GlobalContext.Gvar to the incoming JObject, then call the
 * matching base method with it.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
	public class RptVipPreBirthQueryController : BaseReportController<RptVipPreBirthQueryDTO> 
	{
		public RptVipPreBirthQueryController(): base(new RptVipPreBirthQueryAppService())
		{
		}

		public override GridResponseDTO<RptVipPreBirthQueryDTO> Query(JObject data)
		{
			// Add changes the caller's object in place and throws on a duplicate property name, so
			// a request that already holds these keys fails here.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.Query(data);
		}

		public override QueryListResponseDTO<RptVipPreBirthQueryDTO> QueryPrintData(JObject data)
		{
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.QueryPrintData(data);
		}

		public override ExportResponseDTO Export(JObject data)
		{
			// Export receives the same three extra fields as Query and QueryPrintData.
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
