/*
 * Serves a salesperson deduction detail report through BaseReportController, using
 * RptSaleManDeductDetailAppService. Only Query is overridden; it adds ValueAddedActionFilter with
 * key vafunc_19 and then delegates unchanged to the base.
 */
using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptSaleManDeductDetailController : BaseReportController<RptSaleManDeductDetailDTO>
    {
        public RptSaleManDeductDetailController()
            : base(new RptSaleManDeductDetailAppService())
        {
        }

        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptSaleManDeductDetailDTO> Query(JObject data)
        {
            return base.Query(data);
        }
    }
}
