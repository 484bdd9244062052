/*
 * Serves a detail report through BaseReportController, backed by
 * RptVipSaleManQueryDetailAppService. Each of the four overridden actions adds IsVipOnly,
 * sale_flag and sale_id from GlobalContext.Gvar to the request body, then calls the matching base
 * action with it. This keeps query, print, export and summary generation consistent.
 */
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application;
    using EVMETOR.ESHOP5.Application.Vip;
    using EVMETOR.ESHOP5.PublicComponent;

    public class RptVipSaleManQueryDetailController : BaseReportController<RptVipSaleManQueryDetailDTO>
    {
        public RptVipSaleManQueryDetailController()
            : base(new RptVipSaleManQueryDetailAppService())
        {
        }

        #region 方法重写
      
        /// <summary>
        /// Of the four actions, only Query carries the ValueAddedActionFilter.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipSaleManQueryDetailDTO> Query(JObject data)
        {
            // These are read from global state on each call. A body that already has any of these
            // names makes JObject.Add throw, and a null body cannot be extended.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipSaleManQueryDetailDTO> QueryPrintData(JObject data)
        {
            // Print data gets the same three properties as Query.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            // Export adds the same filters so exported rows match the grid.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Export(data);
        }

        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            // Summary generation receives the same three filters as the other actions.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data); 
        }

        #endregion
    }
}
