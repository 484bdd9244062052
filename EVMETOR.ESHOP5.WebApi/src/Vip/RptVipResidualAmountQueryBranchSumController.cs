/*
 * Serves the RptVipResidualAmountQueryBranchSumDTO report through BaseReportController and a new
 * RptVipResidualAmountQueryBranchSumAppService. Each override adds only IsVipOnly from the shared
 * GlobalContext.Gvar to the request JObject before calling the base method; sale_flag and sale_id
 * are not added.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
	public class RptVipResidualAmountQueryBranchSumController : BaseReportController<RptVipResidualAmountQueryBranchSumDTO> 
	{
		public RptVipResidualAmountQueryBranchSumController(): base(new RptVipResidualAmountQueryBranchSumAppService())
		{
		}

		public override GridResponseDTO<RptVipResidualAmountQueryBranchSumDTO> Query(JObject data)
		{
			// Add throws if the request already contains IsVipOnly, so the client cannot supply
			// that key.
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			return base.Query(data);
		}

		public override QueryListResponseDTO<RptVipResidualAmountQueryBranchSumDTO> QueryPrintData(JObject data)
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
			data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
			return base.CreateReportSum(data);
		}
	}
}
