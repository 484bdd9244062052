/*
 * Serves the member item sales ranking report through the shared report controller, backed by a
 * new RptVipSaleRankItemAppService. Each of the four overrides (query, print data, export, summary
 * generation) inserts IsVipOnly, sale_flag and sale_id from Gvar into the request JSON and then
 * calls the matching base method with the enlarged object. Because all four share the same prefix,
 * the grid, print, export and summary operations reach the base with identical server-side keys.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System.Net.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 经营统计-会员商品销售排行控制器
    /// </summary>
    public class RptVipSaleRankItemController : BaseReportController<RptVipSaleRankItemDTO>
    {
        /// <summary>
        /// 报表的表名必须为View_Rpt_开头
        /// </summary>
        public RptVipSaleRankItemController() : base(new RptVipSaleRankItemAppService())
        {
        }

        /// <summary>
        /// 查询报表数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptVipSaleRankItemDTO> Query(JObject data)
        {
            // The values are taken from Gvar at the time of the request and are added to the
            // caller's object in place. A property of the same name already in the body makes
            // JObject.Add throw, which stops the request before the base is reached.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.Query(data);
        }

        /// <summary>
        /// 查询打印数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptVipSaleRankItemDTO> QueryPrintData(JObject data)
        {
            // Print data is requested with the same three keys, so the values match the grid
            // query.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.Export(data);
        }

        /// <summary>
        /// 生成报表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            // Summary generation is given the same keys, keeping its inputs in line with the other
            // operations.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
