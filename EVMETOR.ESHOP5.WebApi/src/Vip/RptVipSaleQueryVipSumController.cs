/*
 * Serves the member sales summary analysis report through the shared report controller, backed by
 * a new RptVipSaleQueryVipSumAppService. Before calling the base, each override of query, print
 * data, export and summary generation puts IsVipOnly, sale_flag and sale_id from Gvar into the
 * incoming JObject. The four operations stay consistent because they share this same three-line
 * prefix, and a change to one should be repeated in the others.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System.Net.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 经营统计-会员销售汇总分析
    /// </summary>
    public class RptVipSaleQueryVipSumController : BaseReportController<RptVipSaleQueryVipSumDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <remarks>
        /// 报表的表名必须为View_Rpt_开头
        /// </remarks>
        public RptVipSaleQueryVipSumController() : base(new RptVipSaleQueryVipSumAppService())
        {
        }

        /// <summary>
        /// 查询报表数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptVipSaleQueryVipSumDTO> Query(JObject data)
        {
            // The request object is changed in place before the base sees it. JObject.Add rejects
            // a duplicate name, so a client that already sent one of these keys gets an exception
            // here rather than having its value replace the Gvar value.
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
        public override QueryListResponseDTO<RptVipSaleQueryVipSumDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 导出报表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            // Export carries the same three values as the grid query, so the exported file is
            // built from the same inputs.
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
            // The keys are added here as well, so summary generation gets the same Gvar values as
            // the other operations.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
