/*
 * Binds RptSaleAnalysisItemDTO to BaseGroupReportController, either with a new
 * RptSaleAnalysisItemAppService or with one supplied by the caller. Its BuildSystemSetting fills
 * the settings JObject with two values: the ixsavel_customize system variable as byxCustomize, and
 * the service's QueryDayRange as queryDayRange.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleAnalysisItemController : BaseGroupReportController<RptSaleAnalysisItemDTO>
    {
        public RptSaleAnalysisItemController()
            : base(new RptSaleAnalysisItemAppService())
        {
        }

        /// <summary>
        /// 为通用报表框架提供具体的报表应用服务
        /// </summary>
        /// <param name="appService"></param>
        public RptSaleAnalysisItemController(RptSaleAnalysisItemAppService appService)
            : base(appService)
        {
        }

        /// <summary>
        /// 使用强类型的服务对象
        /// </summary>
        private RptSaleAnalysisItemAppService AppService
        {
            get
            {
                // The explicit cast throws InvalidCastException if BaseAS is not a
                // RptSaleAnalysisItemAppService; both constructors here pass that type.
                return (RptSaleAnalysisItemAppService)BaseAS;
            }
        }

        /// <summary>
        /// 构建系统设置
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSystemSetting(JObject setting)
        {
            // base.BuildSystemSetting is not called in this override, and the variable is read
            // through a new SysSettingService instead of BaseAS.
            ISysSettingService settingService = new SysSettingService();

            // null is passed as the fallback argument here, where the other report controllers in
            // this folder pass "0".
            var byxCustomize = settingService.GetSystemValByVarId("ixsavel_customize", null);

            //报表系统设置
            setting.Add(new JProperty("byxCustomize", byxCustomize));
            // QueryDayRange is read through the strongly typed AppService property, so the cast
            // above runs on every call.
            setting.Add(new JProperty("queryDayRange", AppService.QueryDayRange));
        }
    }
}
