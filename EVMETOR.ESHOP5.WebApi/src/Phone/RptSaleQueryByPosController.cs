/*
 * Phone report controller that only supplies a new RptSaleQueryByPosAppservice to its base.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptSaleQueryByPosController : BasePhoneReportController<RptSaleQueryByPosDTO>
    {
        public RptSaleQueryByPosController()
            : base(new RptSaleQueryByPosAppservice())
        {

        }
    }
}
