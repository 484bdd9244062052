/*
 * Phone report controller whose only code passes a new RptStockQueryForItemBarcodeDetailAppService
 * to its base class.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptStockQueryForItemBarcodeDetailController : BasePhoneReportController<RptStockQueryForItemBarcodeDetailDTO>
    {
        public RptStockQueryForItemBarcodeDetailController()
            : base(new RptStockQueryForItemBarcodeDetailAppService())
        {

        }

    }
}
