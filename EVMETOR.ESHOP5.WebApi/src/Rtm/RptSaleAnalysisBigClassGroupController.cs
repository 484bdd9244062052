/*
 * Pairs BaseGroupReportController with RptSaleAnalysisBigClassGroupAppService. It shares
 * RptSaleAnalysisClassDTO with RptSaleAnalysisBigClassController and differs from it only in the
 * service passed to the base.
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
    /// rsm.rntm_sale_analysis_big_class_group
    /// </summary>
    public class RptSaleAnalysisBigClassGroupController
    :BaseGroupReportController<RptSaleAnalysisClassDTO>
    {
        public RptSaleAnalysisBigClassGroupController()
            :base(new RptSaleAnalysisBigClassGroupAppService())
        {
        }
    }
}
