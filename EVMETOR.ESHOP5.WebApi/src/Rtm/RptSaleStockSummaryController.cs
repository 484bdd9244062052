/*
 * Pairs BaseReportController with RptSaleStockSummaryAppService and RptSaleStockSummaryDTO. The
 * class declares only its constructor, so every action, check and response shape comes from the
 * base class.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    ///<summary>商品类别经营分析
    ///[rsm.rntm_sale_stock_summary]
    ///</summary>
    public class RptSaleStockSummaryController : BaseReportController<RptSaleStockSummaryDTO>
    {
        public RptSaleStockSummaryController()
            : base(new RptSaleStockSummaryAppService())
        {

        }

    }
}
