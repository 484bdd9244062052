/*
 * Exposes the direct delivery query by BigCls through inherited report endpoints; its row type is
 * shared with the class query.
 */
using System.Net.Http;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.DCM;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class RptDirectDeliveryQueryBigClsController : BaseReportController<RptDirectDeliveryQueryClassDTO>
    {
        public RptDirectDeliveryQueryBigClsController() : base(new RptDirectDeliveryQueryBigClsAppService())
        {
        }
    }
}
