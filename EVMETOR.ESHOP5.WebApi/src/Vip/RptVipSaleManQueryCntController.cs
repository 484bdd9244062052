/*
 * Serves a report through BaseReportController, backed by RptVipSaleManQueryCntAppService. Every
 * overridden action first adds IsVipOnly, sale_flag and sale_id from GlobalContext.Gvar to the
 * request body. It then delegates to the base action, so all four paths share these filters.
 */
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application;
    using EVMETOR.ESHOP5.Application.Vip;
    using EVMETOR.ESHOP5.PublicComponent;

    public class RptVipSaleManQueryCntController : BaseReportController<RptVipSaleManQueryCntDTO>
    {
        public RptVipSaleManQueryCntController()
            : base(new RptVipSaleManQueryCntAppService())
        {
        }

        #region 方法重写
        /// <summary>
        /// Only Query carries the ValueAddedActionFilter. Print, export and summary generation have
        /// no such attribute here.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipSaleManQueryCntDTO> Query(JObject data)
        {
            // The values come from shared global state at call time. data must be non-null and
            // free of these three names, since JObject.Add throws on a duplicate.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        /// <summary>
        /// Adds the same three properties as Query, so print data is filtered alike.
        /// </summary>
        public override QueryListResponseDTO<RptVipSaleManQueryCntDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.QueryPrintData(data);
        }
        /// <summary>
        /// Export receives identical filters before the base export runs.
        /// </summary>
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Export(data);
        }
        /// <summary>
        /// Summary generation is filtered the same way as the other actions.
        /// </summary>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);  
        }
        #endregion
    }
}
