/*
 * Serves the sales flow report by giving the base report controller a new
 * RptSaleFlowNoGrouptAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 销售流水
    /// </summary>
    public class RptSaleFlowNoGroupController : BaseReportController<RptSaleFlowDTO>
    {
        public RptSaleFlowNoGroupController() : base(new RptSaleFlowNoGrouptAppService()) { }
    }
}
