/*
 * Serves the phone report of item statistics for prepared-goods orders by handing a new
 * RptWsmOrderItemAppService to BasePhoneReportController, whose inherited actions do all the work.
 */
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Application.Prc;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Phone.Wsm
{
    /// <summary>
    /// 开单备货单商品统计
    /// </summary>
    public class RptWsmOrderItemController : BasePhoneReportController<RptWsmOrderItemDTO>
    {
        public RptWsmOrderItemController() : base(new RptWsmOrderItemAppService()) { }
    }
}
