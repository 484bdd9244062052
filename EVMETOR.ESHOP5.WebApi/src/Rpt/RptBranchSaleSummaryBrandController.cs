using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 门店销售品牌汇总表
    /// </summary>
    public class RptBranchSaleSummaryBrandController : BaseReportController<RptBranchSaleSummaryBrandDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptBranchSaleSummaryBrandController"/> class. 
        /// </summary> 
        public RptBranchSaleSummaryBrandController() : base(new RptBranchSaleSummaryBrandAppService())
        { }

        /// <summary> 
        /// Initializes a new instance of the <see cref="RptBranchSaleSummaryBrandController"/> class. 
        /// </summary> 
        /// <param name="appService">门店销售品牌汇总表应用层</param> 
        public RptBranchSaleSummaryBrandController(RptBranchSaleSummaryBrandAppService appService) : base(appService) { }
    }
}
