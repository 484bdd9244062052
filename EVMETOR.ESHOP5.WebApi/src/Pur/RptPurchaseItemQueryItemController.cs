/*
 * Registers the report controller that queries purchase items by product, and adds one extra value
 * to the settings the report base sends out. Either constructor supplies the application service.
 * The override below appends a system setting value to the JObject that the base class passes in.
 */
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// 按商品查询
    /// </summary>
    public class RptPurchaseItemQueryItemController : BaseReportController<RptPurchaseItemQueryItemDTO>
    {
        /// <summary>
        /// 初始化<see cref="RptPurchaseItemQueryItemController"/>类的新实例。
        /// </summary>
        public RptPurchaseItemQueryItemController() : base(new RptPurchaseItemQueryItemAppService())
        {
        }
        /// <summary>
        /// 初始化<see cref="RptPurchaseItemQueryItemController"/>类的新实例。
        /// </summary>
        /// <param name="appService">按商品查询应用层</param>
        public RptPurchaseItemQueryItemController(RptPurchaseItemQueryItemAppService appService) : base(appService) { }

        /// <summary>
        /// Adds exactly one property to the base class's setting object. If a property with the
        /// same name is already present, JObject.Add throws an ArgumentException rather than
        /// overwriting it.
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            ISysSettingService sysSettingService = new SysSettingService();
            // The value is read on every call through a new SysSettingService. It is copied into
            // the JSON as whatever string the lookup returns.
            string customCustomize = sysSettingService.GetSystemValByVarId("ixsavel_customize", null);

            setting.Add(new JProperty("veldebexCustomize", customCustomize));
        }
    }
}
