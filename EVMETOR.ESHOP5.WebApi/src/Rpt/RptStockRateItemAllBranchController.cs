/*
 * Connects RptStockRateItemAllBranchDTO to BaseReportController by passing a new
 * RptStockRateItemAllBranchAppService. The class declares nothing else.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;
using System.Net.Http;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptStockRateItemAllBranchController : BaseReportController<RptStockRateItemAllBranchDTO>
    {
        public RptStockRateItemAllBranchController():
            base(new RptStockRateItemAllBranchAppService())
        {}
    }
}
