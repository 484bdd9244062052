/*
 * Exposes the RptVipSaleQueryBrandDTO report by delegating to BaseReportController, which is built
 * with a new RptVipSaleQueryBrandAppService. Every override copies IsVipOnly, sale_flag and
 * sale_id from the shared GlobalContext.Gvar into the request JObject. It then calls the base
 * method of the same name with that object.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
	public class RptVipSaleQueryBrandController : BaseReportController<RptVipSaleQueryBrandDTO> 
	{
		public RptVipSaleQueryBrandController(): base(new RptVipSaleQueryBrandAppService())
		{
		}

		public override GridResponseDTO<RptVipSaleQueryBrandDTO> Query(JObject data)
		{
			// These values come from GlobalContext.Gvar, not from the request; if the body already
			// holds one of the names, Add throws.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.Query(data);
		}

		public override QueryListResponseDTO<RptVipSaleQueryBrandDTO> QueryPrintData(JObject data)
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
			// CreateReportSum passes the base the same three fields as the other paths.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.CreateReportSum(data);
		}
	}
}
