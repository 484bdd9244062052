/*
 * Phone report controller whose only code passes a new RptStockQueryForItemDetailAppService to its
 * base class.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptStockQueryForItemDetailController : BasePhoneReportController<RptStockQueryForItemDetailDTO>
    {
        public RptStockQueryForItemDetailController()
            : base(new RptStockQueryForItemDetailAppService())
        {

        }

    }
}
