/*
 * Pairs BaseReportController with RptSaleAnalysisBarcodeNoBranchAppService and
 * RptSaleAnalysisBarcodeNoBranchDTO. The class declares only its constructor, so every action,
 * check and response shape comes from the base.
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
    /// rsm.rtm_sale_analysis_barcode_nobranch
    /// </summary>
    public class RptSaleAnalysisBarcodeNoBranchController
        :BaseReportController<RptSaleAnalysisBarcodeNoBranchDTO>
    {
        public RptSaleAnalysisBarcodeNoBranchController()
            :base(new RptSaleAnalysisBarcodeNoBranchAppService())
        {
        }
    }
}
