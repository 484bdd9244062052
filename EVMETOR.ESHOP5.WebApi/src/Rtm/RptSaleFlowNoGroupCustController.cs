/*
 * Pairs BaseReportController with RptSaleFlowNoGroupCustAppService. It shares RptSaleFlowCustDTO
 * with RptSaleFlowCustController but adds no begin_in_days setting.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleFlowNoGroupCustController
        :BaseReportController<RptSaleFlowCustDTO>
    {
        public RptSaleFlowNoGroupCustController()
            :base(new RptSaleFlowNoGroupCustAppService())
        {
        }
    }
}
