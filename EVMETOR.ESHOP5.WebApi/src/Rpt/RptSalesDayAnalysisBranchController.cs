/*
 * Binds RptSalesDayAnalysisBranchDTO to BaseReportController with a new
 * RptSalesDayAnalysisBranchAppService and exposes that service under its concrete type.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class RptSalesDayAnalysisBranchController : BaseReportController<RptSalesDayAnalysisBranchDTO>
    {
        public RptSalesDayAnalysisBranchController()
            : base(new RptSalesDayAnalysisBranchAppService())
        {

        }

        /// <summary>
        /// This is a direct cast of BaseAS, so if BaseAS holds any other service type the getter
        /// throws InvalidCastException instead of returning null.
        /// </summary>
        public RptSalesDayAnalysisBranchAppService RptAS
        {
            get
            {
                return (RptSalesDayAnalysisBranchAppService)BaseAS;
            }
        }
    }
}
