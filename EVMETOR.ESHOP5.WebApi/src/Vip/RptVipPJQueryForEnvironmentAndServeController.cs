/*
 * Report controller for the environment and service evaluation query that relies on the base
 * handler for all its behavior. Its only override, Query, calls the base unchanged so that it can
 * carry ValueAddedActionFilter with key vafunc_19.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using System.Web.Http;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 会员评价-环境及服务质量评价查询控制器
    /// </summary>
    public class RptVipPJQueryForEnvironmentAndServeController : BaseReportController<RptVipPJQueryForEnvironmentAndServeDTO>
    {
        public RptVipPJQueryForEnvironmentAndServeController()
            : base(new RptVipPJQueryForEnvironmentAndServeAppService())
        {

        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipPJQueryForEnvironmentAndServeDTO> Query(JObject data)
        {
            // The request is passed through as received, with no keys added.
            return base.Query(data);
        }

    }
}
