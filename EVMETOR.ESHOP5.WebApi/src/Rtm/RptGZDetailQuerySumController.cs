/*
 * Pairs BaseReportController with RptGZDetailQuerySumAppService and RptGZDetailQuerySumDTO;
 * nothing else is declared, so all request handling is inherited from the base.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptGZDetailQuerySumController
        :BaseReportController<RptGZDetailQuerySumDTO>
    {
        public RptGZDetailQuerySumController()
            :base(new RptGZDetailQuerySumAppService())
        {
        }
    }
}
