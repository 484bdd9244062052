using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 门店销售品类汇总表
    /// </summary>
    public class RptBranchSaleSummaryClassController : BaseReportController<RptBranchSaleSummaryClassDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptBranchSaleSummaryClassController"/> class. 
        /// </summary> 
        public RptBranchSaleSummaryClassController() : base(new RptBranchSaleSummaryClassAppService())
        { }

        /// <summary> 
        /// Initializes a new instance of the <see cref="RptBranchSaleSummaryClassController"/> class. 
        /// </summary> 
        /// <param name="appService">门店销售品类汇总表应用层</param> 
        public RptBranchSaleSummaryClassController(RptBranchSaleSummaryClassAppService appService) : base(appService) { }
    }
}
