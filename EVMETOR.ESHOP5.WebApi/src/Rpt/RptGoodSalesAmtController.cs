/*
 * Binds RptGoodSalesAmtDTO to BaseReportController through a new RptGoodSalesAmtAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptGoodSalesAmtController : BaseReportController<RptGoodSalesAmtDTO>
    {
        public RptGoodSalesAmtController()
            : base(new RptGoodSalesAmtAppService())
        {

        }
    }
}
