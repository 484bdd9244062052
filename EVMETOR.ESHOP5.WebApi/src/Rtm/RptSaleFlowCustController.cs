/*
 * Pairs BaseGroupReportController with RptSaleFlowCustAppService and RptSaleFlowCustDTO. It
 * extends the client settings by first running the base builder, then adding begin_in_days from
 * the rpt_begin_in_days system value.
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
    public class RptSaleFlowCustController
        :BaseGroupReportController<RptSaleFlowCustDTO>
    {
        public RptSaleFlowCustController()
            :base(new RptSaleFlowCustAppService())
        {
        }

        protected override void BuildSystemSetting(JObject setting)
        {
            base.BuildSystemSetting(setting);
            // "0" is the fallback when the variable is absent; SIConverter.TryInt turns the text
            // into an integer.
            var view_tradetype = SIConverter.TryInt(BaseAS.GetSystemValByVarId("rpt_begin_in_days", "0"));
            setting.Add(new JProperty("begin_in_days", view_tradetype));
        }
    }
}
