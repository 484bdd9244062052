/*
 * Serves the account reconciliation query through the grouped report controller base, using a new
 * RptWProfitDetailAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 往来对账查询表
    /// </summary>
    public class RptWProfitDetailController : BaseGroupReportController<RptWProfitDetailDTO>
    {
        public RptWProfitDetailController() : base(new RptWProfitDetailAppService()) { }
    }
}
