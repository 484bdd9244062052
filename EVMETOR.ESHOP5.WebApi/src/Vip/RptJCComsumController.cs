/*
 * Serves the daily consumption report. Query, print, export and sum each extend the client's JSON
 * criteria with IsVipOnly, sale_flag and sale_id from GlobalContext.Gvar, then delegate to
 * BaseReportController, which works with the service passed in the constructor.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
using System.Web.Http;
using System.Web.Http.Description;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 日常消耗统计报表
    /// </summary>
    public class RptJCComsumController : BaseReportController<RptJCComsumDTO>
    {
        /// <summary>
        /// The service instance goes only to the base class; this class holds no field of its own.
        /// </summary>
        public RptJCComsumController() : base(new RptJCComsumAppService()) { }


        /// <summary>
        /// No action filter is applied here; any access rules come from the base class or global
        /// configuration.
        /// </summary>
        public override GridResponseDTO<RptJCComsumDTO> Query([FromBody] JObject data)
        {
            // Because JObject.Add fails on an existing name, a request that already sets
            // IsVipOnly, sale_flag or sale_id throws instead of overriding them.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        /// <summary>
        /// 查询打印数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptJCComsumDTO> QueryPrintData([FromBody] JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));

            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));

            return base.Export(data);
        }

        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
