/*
 * Report controller for the vips of marketing groups. Each override of query, summary, print and
 * export adds the same global-context values to the request JSON and then calls the base report
 * implementation with the app service given at construction.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Web.Http;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class VipMarketingGroupVipsController : BaseReportController<EVMETOR.ESHOP5.Application.Vip.VipMarketingGroupVipsFetchResponse>
    {
        private ISysSettingService _sysSetSRV;

        public VipMarketingGroupVipsController()
            : base(new EVMETOR.ESHOP5.Application.Vip.VipMarketingGroupVipsAppService())
        {
            _sysSetSRV = new SysSettingService();
        }
        /// <summary>
        /// 查询报表
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<EVMETOR.ESHOP5.Application.Vip.VipMarketingGroupVipsFetchResponse> Query(Newtonsoft.Json.Linq.JObject data)
        {

            AddCommonJProperties(data);
            return base.Query(data);
        }
        /// <summary>
        /// 合计显示
        /// </summary>
        public override QueryOneResponseDTO<bool> CreateReportSum(Newtonsoft.Json.Linq.JObject data)
        {
            AddCommonJProperties(data);
            return base.CreateReportSum(data);
        }
        /// <summary>
        /// 打印
        /// </summary>
        public override QueryListResponseDTO<EVMETOR.ESHOP5.Application.Vip.VipMarketingGroupVipsFetchResponse> QueryPrintData(Newtonsoft.Json.Linq.JObject data)
        {
            AddCommonJProperties(data);
            return base.QueryPrintData(data);
        } 
        /// <summary>
        /// 导出
        /// </summary>
        public override ExportResponseDTO Export(Newtonsoft.Json.Linq.JObject data)
        {
            AddCommonJProperties(data);
            return base.Export(data);
        }
        /// <summary>
        /// Mutates the caller's JObject in place. JObject.Add throws if a property with the same
        /// name already exists, so a request that already holds any of these keys fails instead of
        /// being overwritten. The flags go as "1"/"0" strings, while isVipOnly and IsQueryByProc
        /// keep their raw values.
        /// </summary>
        private void AddCommonJProperties(Newtonsoft.Json.Linq.JObject data)
        {
            data.Add(new JProperty("loginBranchNo", PublicComponent.GlobalContext.Gvar.LoginBranchNo));
            data.Add(new JProperty("isAreaOper", PublicComponent.GlobalContext.Gvar.IsAreaOper ? "1" : "0"));
            data.Add(new JProperty("tradeType", PublicComponent.GlobalContext.Gvar.TradeType));
            data.Add(new JProperty("isVipOnly", PublicComponent.GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("saleFlag", PublicComponent.GlobalContext.Gvar.Sale_flag ? "1" : "0"));
            data.Add(new JProperty("saleId", PublicComponent.GlobalContext.Gvar.Sale_id));
            data.Add(new JProperty("operId", PublicComponent.GlobalContext.Gvar.OperId));
            data.Add(new JProperty("IsQueryByProc", true));
        }
    }
}
