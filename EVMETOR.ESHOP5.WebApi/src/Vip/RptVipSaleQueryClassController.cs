/*
 * Implements the RptVipSaleQueryClassDTO report on top of BaseReportController, which is given a
 * new RptVipSaleQueryClassAppService. Query, QueryPrintData, Export and CreateReportSum share one
 * sequence: append IsVipOnly, sale_flag and sale_id from the shared GlobalContext.Gvar to the
 * incoming JObject, then return the base method's result for it.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
	public class RptVipSaleQueryClassController : BaseReportController<RptVipSaleQueryClassDTO> 
	{
		public RptVipSaleQueryClassController(): base(new RptVipSaleQueryClassAppService())
		{
		}

		public override GridResponseDTO<RptVipSaleQueryClassDTO> Query(JObject data)
		{
			// The fields are added before delegation so that the base sees them; a duplicate name
			// in the body makes JObject.Add throw, and a null data throws here as well.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.Query(data);
		}

		public override QueryListResponseDTO<RptVipSaleQueryClassDTO> QueryPrintData(JObject data)
		{
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
			data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
			return base.QueryPrintData(data);
		}

		public override ExportResponseDTO Export(JObject data)
		{
			// Export gets the same three fields before the base runs.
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
