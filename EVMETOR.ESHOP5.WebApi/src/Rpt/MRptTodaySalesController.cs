/*
 * Today's-sales report controller. On top of the inherited report query, it exposes one
 * configuration flag, read from the system settings, that tells the client whether time-based
 * search is shown.
 */
namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    using System.Net.Http;
    using System.Web.Http;

    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Application.Rpt;
    using EVMETOR.ESHOP5.WebApi;

    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;

    /// <summary>
    /// 今日销售
    /// </summary>
    /// <remarks>
    /// 统计分析\今日销售
    /// </remarks>
    public class MRptTodaySalesController : BasePhoneReportController<MRptTodaySalesDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MRptTodaySalesController() : base(new MRptTodaySalesAppservice())
        {
        }

        /// <summary>
        /// 获取今日销售配置参数
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JObject SystemSetting()
        {
            
            var result = new JObject();
            // A new settings service is created on every call. The returned object has one
            // property named after the setting key, holding whatever the service returns when
            // given that key and "0".
            var syssetting = new SysSettingService();

            //是否允许时间查询：
            result.Add(new JProperty("todaysale_show_timesearch", syssetting.GetSystemValByVarId("todaysale_show_timesearch", "0")));
            return result;
        }
    }
}
