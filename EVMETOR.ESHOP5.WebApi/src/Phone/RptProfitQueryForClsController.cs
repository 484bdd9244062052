/*
 * Phone report controller whose only code supplies a new RptProfitQueryForClsAppService to
 * BasePhoneReportController.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptProfitQueryForClsController : BasePhoneReportController<RptProfitQueryForClsDTO>
    {
        public RptProfitQueryForClsController()
            : base(new RptProfitQueryForClsAppService())
        {

        }
    }
}
