/*
 * Phone report controller that only passes a new RptStockQueryForClsAppService to its base.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptStockQueryForClsController : BasePhoneReportController<RptStockQueryForClsDTO>
    {
        public RptStockQueryForClsController()
            : base(new RptStockQueryForClsAppService())
        {

        }
    }
}
