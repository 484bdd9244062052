/*
 * Serves RptStockQueryWSDTO rows through the plain, ungrouped base report controller, using its
 * own RptStockQueryWSNoneSubSumAppService.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Stm;
using System.Web;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptStockQueryWSNoneSubSumController : BaseReportController<RptStockQueryWSDTO>
    {
        public RptStockQueryWSNoneSubSumController()
            : base(new RptStockQueryWSNoneSubSumAppService())
        {
        }
    }
}
