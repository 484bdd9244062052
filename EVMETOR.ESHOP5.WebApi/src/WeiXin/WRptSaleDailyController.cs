/*
 * Web API controller for the daily sales detail report: it passes a new WRptSaleDailyAppService to
 * BaseReportController, which serves WRptSaleDailyDTO rows.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.WeiXin;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity.Infrastructure;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.WeiXin
{
    /// <summary>
    /// 销售明细
    /// </summary>
    public class WRptSaleDailyController : BaseReportController<WRptSaleDailyDTO>
    {
        public WRptSaleDailyController() :
            base(new WRptSaleDailyAppService())
        {
        }
      
    }
}
