/*
 * Binds RptPayFlowTradeDTO to BaseReportController with a new RptPayFlowTradeAppService, and
 * extends the JObject filled by BuildSystemSetting with an integer begin_in_days read from system
 * variable rpt_begin_in_days.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptPayFlowTradeController : BaseReportController<RptPayFlowTradeDTO>
    {
        public RptPayFlowTradeController()
            : base(new RptPayFlowTradeAppService())
        {
        }

        /// <summary>
        /// 构建系统设置
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSystemSetting(JObject setting)
        {
            // Runs first so the base entries are already in setting; JObject.Add throws if a
            // property named begin_in_days is already present.
            base.BuildSystemSetting(setting);
            // The string "0" is passed as the fallback argument, and SIConverter.TryInt turns the
            // stored text into the int added below.
            var begin_in_days = SIConverter.TryInt(BaseAS.GetSystemValByVarId("rpt_begin_in_days", "0"));
            setting.Add(new JProperty("begin_in_days", begin_in_days));
        }
    }
}
