/*
 * Serves the RptStockQueryWSDTO report through the grouped report base controller and adds one
 * system setting to the settings object it builds.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure;
using System.Web;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptStockQueryWSController : BaseGroupReportController<RptStockQueryWSDTO>
    {
        public RptStockQueryWSController()
            : base(new RptStockQueryWSAppService())
        {
        }

        protected override void BuildSystemSetting(JObject setting)
        {
            var sysSettingService = new SysSettingService();
            // Does not call the base version, so this is the only entry added here; JObject.Add
            // throws if byxCustomize is already present.
            var val2 = sysSettingService.GetSystemValByVarId("ixsavel_customize", null);
            setting.Add(new JProperty("byxCustomize", val2));
        }
    }
}
