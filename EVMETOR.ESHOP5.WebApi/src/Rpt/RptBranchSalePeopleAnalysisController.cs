/*
 * Registers a report controller over RptBranchSalePeopleAnalysisDTO. All of its actions come from
 * BaseReportController, driven by the service given in its constructor.
 */
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Has only a parameterless constructor, so each instance builds its own
    /// RptBranchSalePeopleAnalysisAppService and no other service can be supplied.
    /// </summary>
    public class RptBranchSalePeopleAnalysisController: BaseReportController<RptBranchSalePeopleAnalysisDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptBranchSalePeopleAnalysisController"/> class. 
        /// </summary> 
        public RptBranchSalePeopleAnalysisController() : base(new RptBranchSalePeopleAnalysisAppService())
        { }

    }
}
