/*
 * Binds RptGoodSalesQtyDTO to BaseReportController and supplies a new RptGoodSalesQtyAppService on
 * every construction.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptGoodSalesQtyController : BaseReportController<RptGoodSalesQtyDTO>
    {
        public RptGoodSalesQtyController()
            : base(new RptGoodSalesQtyAppService())
        {

        }
       
    }
}
