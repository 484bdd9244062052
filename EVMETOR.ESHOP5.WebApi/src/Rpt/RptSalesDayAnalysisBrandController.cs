/*
 * Connects RptSalesDayAnalysisBrandDTO to BaseReportController by giving the base a new
 * RptSalesDayAnalysisBrandAppService. No other members are declared.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class RptSalesDayAnalysisBrandController : BaseReportController<RptSalesDayAnalysisBrandDTO>
    {
        public RptSalesDayAnalysisBrandController() :
            base(new RptSalesDayAnalysisBrandAppService())
        { }
    }
}
