/*
 * Binds the transfer profit by branch DTO to its app service, so the inherited base report
 * endpoints serve this report unchanged.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.WebApi;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Transfer profit by branch; all endpoints inherited.
    /// </summary>
    public class RptTransferProfitBranchController : BaseReportController<RptTransferProfitBranchDTO>
    {
        /// <summary>
        /// Each controller instance constructs its own app service and hands it to the base.
        /// </summary>
        public RptTransferProfitBranchController() : base(new RptTransferProfitBranchAppService()) { }
    }
}
