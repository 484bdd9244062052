/*
 * Pairs RptPurchaseItemQueryBranchDTO with BaseReportController; all behavior beyond construction
 * is inherited.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptPurchaseItemQueryBranchController : BaseReportController<RptPurchaseItemQueryBranchDTO>
    {
        /// <summary>
        /// Every instance constructs its own RptPurchaseItemQueryBranchAppService and hands it to
        /// the base.
        /// </summary>
        public RptPurchaseItemQueryBranchController()
            : base(new RptPurchaseItemQueryBranchAppService())
        { }
    }
}
