/*
 * Serves the over-stock report. It overrides the system settings step so the settings carry the
 * multi_warehouse system value.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptOverStockController : BaseReportController<RptOverStockDTO>
    {
        public RptOverStockController() : base(new RptOverStockAppService()) { }

        /// <summary>
        /// base.BuildSystemSetting is not invoked, so the only key this method writes is
        /// multi_warehouse.
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            // A new SysSettingService is built on each call, and the value it returns goes into
            // the settings unchanged.
            var sysSetting = new SysSettingService();
            //增加属性- 多仓库使用
            var multiWareHouse = sysSetting.GetSystemValByVarId("multi_warehouse", null);
            setting.Add(new JProperty("multi_warehouse", multiWareHouse));
        }


    }
}
