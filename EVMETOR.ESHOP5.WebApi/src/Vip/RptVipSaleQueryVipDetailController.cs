/*
 * Serves the member sales detail report through the shared report controller, backed by a new
 * RptVipSaleQueryVipDetailAppService. Each of the four overrides (grid query, print data, export
 * and summary generation) adds the same three properties, IsVipOnly, sale_flag and sale_id, to the
 * request JSON from Gvar and then hands the request to the matching base method. Every operation
 * therefore gets the same server-side values, and none of them depends on the client sending those
 * keys.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System.Net.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 经营统计-会员销售明细控制器
    /// </summary>
    public class RptVipSaleQueryVipDetailController : BaseReportController<RptVipSaleQueryVipDetailDTO>
    {
        /// <summary>
        /// 报表的表名必须为View_Rpt_开头
        /// </summary>
        public RptVipSaleQueryVipDetailController() : base(new RptVipSaleQueryVipDetailAppService())
        {
        }

        /// <summary>
        /// 查询报表数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptVipSaleQueryVipDetailDTO> Query(JObject data)
        {
            // The values are read from Gvar at call time and written into the caller's JObject in
            // place. Newtonsoft's Add throws if a property of the same name already exists, so a
            // request that already contains IsVipOnly, sale_flag or sale_id fails instead of
            // replacing the server value. A null body fails at this same line.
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
        public override QueryListResponseDTO<RptVipSaleQueryVipDetailDTO> QueryPrintData(JObject data)
        {
            // The same three keys as in Query, so print data is requested with the same values as
            // the grid.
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
            // Summary generation gets the keys too, so the base receives the same values as the
            // query.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
