/*
 * Phone report controller whose only code passes a new RptStockQueryForItemBarcodeAppservice to
 * its base class.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptStockQueryForItemBarcodeController : BasePhoneReportController<RptStockQueryForItemBarcodeDTO>
    {
        public RptStockQueryForItemBarcodeController()
            : base(new RptStockQueryForItemBarcodeAppservice())
        {

        }
    }
}
