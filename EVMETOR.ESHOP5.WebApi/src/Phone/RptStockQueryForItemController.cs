/*
 * Phone report controller whose only code hands a new RptStockQueryForItemAppservice to its base.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptStockQueryForItemController : BasePhoneReportController<RptStockQueryForItemDTO>
    {
        public RptStockQueryForItemController()
            : base(new RptStockQueryForItemAppservice())
        {

        }
    }
}
