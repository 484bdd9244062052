/*
 * Serves a send query report through the inherited BaseReportController actions, backed by
 * RptSpecSaveSendQueryAppService. Query, print data, export and summary generation are overridden
 * only to add IsVipOnly, sale_flag and sale_id from GlobalContext.Gvar to the request body. Each
 * then hands the extended body to the base action, so all four paths see identical extra filters.
 */
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application;
    using EVMETOR.ESHOP5.Application.Vip;
    using EVMETOR.ESHOP5.PublicComponent;

    public class RptSpecSaveSendQueryController : BaseReportController<RptSpecSaveSendQueryDTO>
    {
        public RptSpecSaveSendQueryController()
            : base(new RptSpecSaveSendQueryAppService())
        {
        }

        #region 方法重写

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptSpecSaveSendQueryDTO> Query(JObject data)
        {
            // The three values are read from global state on every call. A body that already
            // carries any of these names makes JObject.Add throw, and a null body cannot be
            // extended.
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
        public override QueryListResponseDTO<RptSpecSaveSendQueryDTO> QueryPrintData(JObject data)
        { 
            // Print data gets the same three properties as Query, keeping printed rows in step
            // with the grid.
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
            // Export appends the same filters before the base export runs.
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
            // Summary generation is filtered the same way as the other three actions.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }

        #endregion
    }
}
