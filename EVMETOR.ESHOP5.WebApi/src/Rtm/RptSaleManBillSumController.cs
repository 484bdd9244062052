/*
 * Serves the salesperson sales statistics report by giving the base report controller a new
 * RptSaleManBillSumAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 营业员销售统计
    /// </summary>
    public class RptSaleManBillSumController : BaseReportController<RptSaleManBillSumDTO>
    {
        public RptSaleManBillSumController() : base(new RptSaleManBillSumAppService()) { }
    }
}
