/*
 * Web API controller for the lottery-loss report: it adds no actions of its own and hands a new
 * WRptLotteryLossQueryAppService to BaseReportController, which serves LotteryLossDTO rows.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.WeiXin;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity.Infrastructure;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.WeiXin
{
    public class WRptLotteryLossQueryController : BaseReportController<LotteryLossDTO>
    {
        public WRptLotteryLossQueryController() :
            base(new WRptLotteryLossQueryAppService())
        {
        }
    }
}
