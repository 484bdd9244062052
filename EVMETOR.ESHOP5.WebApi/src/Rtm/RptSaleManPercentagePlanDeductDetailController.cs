/*
 * Pairs BaseReportController with RptSaleManPercentagePlanDeductDetailAppService and
 * RptSaleManPercentagePlanDeductDetailDTO; the class adds no members, so every action it serves
 * comes from the base.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleManPercentagePlanDeductDetailController
        :BaseReportController<RptSaleManPercentagePlanDeductDetailDTO>
    {
        public RptSaleManPercentagePlanDeductDetailController()
            :base(new RptSaleManPercentagePlanDeductDetailAppService())
        {
        }
    }
}
