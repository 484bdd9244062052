/*
 * Pairs BaseReportController with RptSaleManPercentageProfitDeductAppService and
 * RptSaleManPercentageProfitDeductDTO. Only the constructor is declared here, so request handling,
 * checks and responses all come from the base class.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// rsm.rtm_sale_man_percenrage_profit_deduct
    /// </summary>
    public class RptSaleManPercentageProfitDeductController
        :BaseReportController<RptSaleManPercentageProfitDeductDTO>
    {
        public RptSaleManPercentageProfitDeductController()
            :base(new RptSaleManPercentageProfitDeductAppService())
        {
        }
    }
}
