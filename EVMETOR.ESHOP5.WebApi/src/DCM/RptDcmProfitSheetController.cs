/*
 * Exposes the DCM profit sheet report through the inherited BaseReportController endpoints, backed
 * by a new RptDcmProfitSheetAppService.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class RptDcmProfitSheetController : BaseReportController<RptDcmProfitSheetDTO>
    {
        public RptDcmProfitSheetController() : base(new RptDcmProfitSheetAppService())
        {
        }
    }
}
