/*
 * Binds RptSaleFlowDTO to BaseGroupReportController with a new RptSaleFlowAppService, and adds
 * begin_in_days, read as an integer from the rpt_begin_in_days system variable, to the JObject
 * filled by BuildSystemSetting.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleFlowController : BaseGroupReportController<RptSaleFlowDTO>
    {
        public RptSaleFlowController()
            : base(new RptSaleFlowAppService())
        {
        }

        /// <summary>
        /// 构建系统设置
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSystemSetting(JObject setting)
        {
            // The base settings go in first; adding begin_in_days afterwards would make
            // JObject.Add throw if the base had already added a property of that name.
            base.BuildSystemSetting(setting);
            // The variable is looked up through BaseAS with "0" as the fallback argument, then
            // SIConverter.TryInt converts the text to an int.
            var begin_in_days = SIConverter.TryInt(BaseAS.GetSystemValByVarId("rpt_begin_in_days", "0"));
            setting.Add(new JProperty("begin_in_days", begin_in_days));
        }
    }
}
