/*
 * Routes RptVipNewSaleDTO report calls to BaseReportController, which receives a new
 * RptVipNewSaleAppService when it is built. Query, QueryPrintData, Export and CreateReportSum each
 * append IsVipOnly, sale_flag and sale_id from the shared GlobalContext.Gvar before delegating, so
 * every path reaches the base with the same extra fields.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
	public class RptVipNewSaleController : BaseReportController<RptVipNewSaleDTO> 
	{
		public RptVipNewSaleController(): base(new RptVipNewSaleAppService())
		{
		}

		public override GridResponseDTO<RptVipNewSaleDTO> Query(JObject data)
		{
			// The values are added before the base call so that the base sees them; a body that
			// already has one of these names makes Add throw.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.Query(data);
		}

		public override QueryListResponseDTO<RptVipNewSaleDTO> QueryPrintData(JObject data)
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
