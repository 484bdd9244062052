/*
 * Exposes the score history report through the base report controller unchanged, adding no filter
 * values and overriding no action.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using System.Web.Http;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptScoreQueryHisController : BaseReportController<RptScoreQueryHisDTO>
    {
        public RptScoreQueryHisController() : base(new RptScoreQueryHisAppService()) { }
    }
}
