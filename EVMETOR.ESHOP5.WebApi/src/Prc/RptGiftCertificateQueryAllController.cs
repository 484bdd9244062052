/*
 * Serves the gift shopping-voucher statistics report through BaseReportController, backed by
 * RptGiftCertificateQueryAllAppService. Each of the four overridden actions (paged query, print
 * data, export and day/month summary generation) adds the same three values from the static Gvar
 * of GlobalContext to the incoming request object. It then defers to the base implementation, so
 * the service receives IsVipOnly, sale_flag and sale_id as ordinary request parameters.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Prc;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Prc
{
    /// <summary>
    /// 赠送购物券统计表
    /// </summary>
    public class RptGiftCertificateQueryAllController : BaseReportController<RptGiftCertificateQueryAllDTO>
    {
        public RptGiftCertificateQueryAllController() : base(new RptGiftCertificateQueryAllAppService()) { }

        #region 默认报表查询
        /// <summary>
        /// 分页查询对象
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptGiftCertificateQueryAllDTO> Query(JObject data)
        {
            #region 增加业务变量
            // JObject.Add throws if the name already exists, so a request that already carries
            // IsVipOnly, sale_flag or sale_id fails here instead of being overwritten; a null data
            // throws as well.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            #endregion

            // The base query receives the enlarged object, so the server-side Gvar values travel
            // together with the client's own filters.
            return base.Query(data);
        }

        /// <summary>
        /// 查询打印数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptGiftCertificateQueryAllDTO> QueryPrintData(JObject data)
        {
            #region 增加业务变量
            // Print data is requested with the same three added parameters as Query, so both see
            // the same parameter set.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            #endregion
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            #region 增加业务变量
            // Export repeats the additions so the exported file is built from the same parameter
            // set as the grid query.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            #endregion
            return base.Export(data);
        }
        #endregion

        #region 日月合计报表
        /// <summary>
        /// 生成日月合计报表
        /// </summary>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            #region 增加业务变量
            // Summary generation also gets the three values before the base builds the day and
            // month totals.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            #endregion

            return base.CreateReportSum(data);
        }

        #endregion
    }
}
