/*
 * Declares no overrides, so BaseReportController handles requests unchanged, using a new
 * RptVipSaleQueryHisAppService instance.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
	public class RptVipSaleQueryHisController : BaseReportController<RptVipSaleQueryHisDTO> 
	{
		public RptVipSaleQueryHisController(): base(new RptVipSaleQueryHisAppService())
		{
		}
	}
}
