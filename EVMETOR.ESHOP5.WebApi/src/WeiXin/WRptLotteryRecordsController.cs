/*
 * Web API controller for lottery draw records: its only code passes a new
 * WRptLotteryRecordsAppService to BaseReportController, which serves LRecordDTO rows.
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
    public class WRptLotteryRecordsController : BaseReportController<LRecordDTO>
    {
        public WRptLotteryRecordsController() :
            base(new WRptLotteryRecordsAppService())
        {
        }
      
    }
}
