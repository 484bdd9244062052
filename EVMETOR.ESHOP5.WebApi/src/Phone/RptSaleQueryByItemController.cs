/*
 * Phone report controller that only supplies a new RptSaleQueryByItemAppservice to its base.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptSaleQueryByItemController : BasePhoneReportController<RptSaleQueryByItemDTO>
    {
        public RptSaleQueryByItemController()
            : base(new RptSaleQueryByItemAppservice())
        {

        }
    }
}
