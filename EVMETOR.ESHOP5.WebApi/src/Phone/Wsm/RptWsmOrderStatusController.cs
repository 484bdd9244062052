/*
 * Serves the phone report of prepared-goods order status; it declares no actions of its own, so
 * every action is inherited from BasePhoneReportController working over a new
 * RptWsmOrderStatusAppservice.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Application.Prc;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Phone.Wsm
{
    /// <summary>
    /// 开单备货单状态
    /// </summary>
    public class RptWsmOrderStatusController : BasePhoneReportController<RptWsmOrderStatusDTO>
    {
        public RptWsmOrderStatusController() : base(new RptWsmOrderStatusAppservice()) { }
    }
}
