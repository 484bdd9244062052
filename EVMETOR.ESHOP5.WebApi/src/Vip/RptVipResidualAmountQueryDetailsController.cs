/*
 * Backs the RptVipResidualAmountQueryDetailsDTO report with BaseReportController and a new
 * RptVipResidualAmountQueryDetailsAppService. Query, QueryPrintData, Export and CreateReportSum
 * each insert IsVipOnly, read from the shared GlobalContext.Gvar, into the incoming JObject and
 * forward that changed object to the base.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
	public class RptVipResidualAmountQueryDetailsController : BaseReportController<RptVipResidualAmountQueryDetailsDTO> 
	{
		public RptVipResidualAmountQueryDetailsController(): base(new RptVipResidualAmountQueryDetailsAppService())
		{
		}

		public override GridResponseDTO<RptVipResidualAmountQueryDetailsDTO> Query(JObject data)
		{
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			return base.Query(data);
		}

		public override QueryListResponseDTO<RptVipResidualAmountQueryDetailsDTO> QueryPrintData(JObject data)
		{
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			return base.QueryPrintData(data);
		}

		public override ExportResponseDTO Export(JObject data)
		{
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			return base.Export(data);
		}

		public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
		{
			// As in the other overrides, a request that already has IsVipOnly makes JObject.Add
			// throw before the summary is built.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			return base.CreateReportSum(data);
		}
	}
}
