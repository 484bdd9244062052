/*
 * Serves the RptStockInOutDTO report through the grouped report base controller, which gets a
 * fresh RptStockInOutAppService on construction.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain;
using System.Web;
using EVMETOR.ESHOP5.Domain.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptStockInOutController : BaseGroupReportController<RptStockInOutDTO>
    {
        public RptStockInOutController()
            : base(new RptStockInOutAppService())
        {
        }
    }
}
