/*
 * Pairs BaseGroupReportController with RptSaleAnalysisBigClassAppService. It uses
 * RptSaleAnalysisClassDTO, which the big-class group and top-class controllers also use, and
 * declares only its constructor.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// rsm.rpt_sale_analysis_big_class
    /// </summary>
    public class RptSaleAnalysisBigClassController
        :BaseGroupReportController<RptSaleAnalysisClassDTO>
    {
        public RptSaleAnalysisBigClassController()
            :base(new RptSaleAnalysisBigClassAppService())
        {
        }
    }
}
