using EVMETOR.ESHOP5.Application.Vip;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.WebApi;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 会员消费-汇总查询
    /// </summary>
    public class RptVipConsumeQuerySummaryController : BaseReportController<RptVipConsumeQuerySummaryDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public RptVipConsumeQuerySummaryController() : base(new RptVipConsumeQuerySummaryAppService())
        {
        }

        /// <summary>
        /// 自定义查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        [HttpPost]
        public override GridResponseDTO<RptVipConsumeQuerySummaryDTO> Query(JObject data)
        {
            //调用基类查询
            return base.Query(data);
        }
    }
}
