/*
 * Serves a report through the inherited BaseReportController actions, backed by
 * RptSpecSaveComsumRechargeSummaryAppService. Each of the four overridden actions (query, print
 * data, export and summary generation) first adds the IsVipOnly, sale_flag and sale_id values from
 * GlobalContext.Gvar to the request body. It then delegates to the matching base action, so every
 * path receives the same request-level filters.
 */
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application;
    using EVMETOR.ESHOP5.Application.Vip;
    using EVMETOR.ESHOP5.PublicComponent;

    public class RptSpecSaveComsumRechargeSummaryController : BaseReportController<RptSpecSaveComsumRechargeSummaryDTO>
    {
        public RptSpecSaveComsumRechargeSummaryController()
            : base(new RptSpecSaveComsumRechargeSummaryAppService())
        {
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptSpecSaveComsumRechargeSummaryDTO> Query(JObject data)
        {
            // These values come from shared global state read at call time, not from the client.
            // data must be non-null and must not already contain any of these three names, because
            // JObject.Add throws on a duplicate property name.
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
        public override QueryListResponseDTO<RptSpecSaveComsumRechargeSummaryDTO> QueryPrintData(JObject data)
        {
            // Adds the same three properties as Query, so printed rows are filtered like the grid.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 导出数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            // Export adds the same filters, so exported rows match the queried ones.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Export(data);
        }

        /// <summary>
        /// 生成报表汇总
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            // Summary generation receives the same three filters as the other actions.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
