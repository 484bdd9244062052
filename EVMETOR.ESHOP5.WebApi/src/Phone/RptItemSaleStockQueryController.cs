/*
 * Phone report controller whose only code hands a new RptItemSaleStockQueryAppservice to its base
 * class.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptItemSaleStockQueryController : BasePhoneReportController<RptItemSaleStockQueryDTO>
    {
        public RptItemSaleStockQueryController()
            : base(new RptItemSaleStockQueryAppservice())
        {

        }
    }
}
