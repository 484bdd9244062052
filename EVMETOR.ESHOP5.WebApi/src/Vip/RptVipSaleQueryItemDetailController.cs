/*
 * Handles the RptVipSaleQueryItemDetailDTO report through BaseReportController and a new
 * RptVipSaleQueryItemDetailAppService. Each of the four overrides adds IsVipOnly, sale_flag and
 * sale_id from the shared GlobalContext.Gvar to the caller's JObject before forwarding it. As a
 * result, grid, print, export and summary requests carry the same added fields.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
	public class RptVipSaleQueryItemDetailController : BaseReportController<RptVipSaleQueryItemDetailDTO> 
	{
		public RptVipSaleQueryItemDetailController(): base(new RptVipSaleQueryItemDetailAppService())
		{
		}

		public override GridResponseDTO<RptVipSaleQueryItemDetailDTO> Query(JObject data)
		{
			// The object is changed in place, and JObject.Add throws on a name that is already
			// present, so clients must leave these three keys out.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.Query(data);
		}

		public override QueryListResponseDTO<RptVipSaleQueryItemDetailDTO> QueryPrintData(JObject data)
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
			// Summary creation receives the same three fields.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.CreateReportSum(data);
		}
	}
}
