using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure.Stm;
using System.Web;
using EVMETOR.ESHOP5.Domain.Repository;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESharp.CrossCutting.Validator;
using EVMETOR.ESharp.CrossCutting.Validator.Specification;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// Summary stock in/out report, using the plain report base rather than the grouped one.
    /// </summary>
    public class RptStockInOutSummaryController : BaseReportController<RptStockInOutSummaryDTO>
    {
        public RptStockInOutSummaryController()
            : base(new RptStockInOutSummaryAppService())
        {

        }
    }
}
