/*
 * Pairs BaseReportController with RptSaleManBillDaySumAppService and RptSaleManBillSumDTO; nothing
 * else is declared, so every action is inherited from the base.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleManBillDaySumController
        :BaseReportController<RptSaleManBillSumDTO>
    {
        public RptSaleManBillDaySumController()
            :base(new RptSaleManBillDaySumAppService())
        {
        }
    }
}
