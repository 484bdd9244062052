/*
 * Specialises the generic report controller base for the detail report DTO.
 */
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    public class FLSheetReportDetailController : BaseReportController<FLSheetReportDetailDTO>
    {
        /// <summary>
        /// Each controller instance constructs its own service object.
        /// </summary>
        public FLSheetReportDetailController() : base(new FLSheetReportDetailAppService())
        {
        }
    }
}
