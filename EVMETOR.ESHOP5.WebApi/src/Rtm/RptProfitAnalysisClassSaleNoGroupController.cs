/*
 * Pairs BaseReportController with RptProfitAnalysisClassSaleNoGroupAppService. It reuses
 * RptProfitAnalysisClassSaleDTO, the same type argument as RptProfitAnalysisClassSaleController,
 * and declares nothing beyond its constructor.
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
    /// rsm.rtm_pop_profit_analysis_class_sale_nogroup
    /// </summary>
    public class RptProfitAnalysisClassSaleNoGroupController
        :BaseReportController<RptProfitAnalysisClassSaleDTO>
    {
        public RptProfitAnalysisClassSaleNoGroupController()
            :base(new RptProfitAnalysisClassSaleNoGroupAppService())
        {
        }
    }
}
