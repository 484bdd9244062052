/*
 * Serves a PurValideDTO report through the shared report controller and adds one operator-specific
 * flag to the settings JSON that the base builds.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.WebApi.Adm;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class PurValideController : BaseReportController<PurValideDTO>
    {
        public PurValideController() : base(new PurValideAppService())
        {

        }      

        protected override void BuildSystemSetting(JObject setting)
        {
            base.BuildSystemSetting(setting);
            // The cast relies on ReportAS holding the PurValideAppService passed in the
            // constructor; JObject.Add throws if the base already added this key.
            setting.Add(new JProperty("hasNoPoGrant", ((PurValideAppService)(ReportAS)).HasPoGrant(CurrentOperId, CurrentBranchTradeType)));
        }
    }
}
