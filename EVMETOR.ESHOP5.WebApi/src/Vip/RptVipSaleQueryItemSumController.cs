/*
 * Serves the RptVipSaleQueryItemSumDTO report by wrapping BaseReportController with a new
 * RptVipSaleQueryItemSumAppService. Every override adds IsVipOnly, sale_flag and sale_id, read
 * from the shared GlobalContext.Gvar, to the request JObject. It then hands that object to the
 * matching base method and returns that method's result unchanged.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
	public class RptVipSaleQueryItemSumController : BaseReportController<RptVipSaleQueryItemSumDTO> 
	{
		public RptVipSaleQueryItemSumController(): base(new RptVipSaleQueryItemSumAppService())
		{
		}

		public override GridResponseDTO<RptVipSaleQueryItemSumDTO> Query(JObject data)
		{
			// Because Add throws on an existing property name, a body that already sends
			// IsVipOnly, sale_flag or sale_id fails instead of being overwritten.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.Query(data);
		}

		public override QueryListResponseDTO<RptVipSaleQueryItemSumDTO> QueryPrintData(JObject data)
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
			// The same three fields are added before the summary is built.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.CreateReportSum(data);
		}
	}
}
