/*
 * Serves the sheet-result report. Query, print, export and sum creation all route their JSON
 * through one private helper, which appends IsVipOnly, sale_flag and sale_id from
 * GlobalContext.Gvar. Each action then calls its base counterpart. GetReportSum is overridden to
 * return null.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVBSheetResultQueryController : BaseReportController<RptVBSheetResultQueryDTO>
    {
        public RptVBSheetResultQueryController() : base(new RptVBSheetResultQueryAppService()) { }

        /// <summary>
        /// Only Query carries this filter attribute; print, export and sum requests do not pass
        /// through it.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVBSheetResultQueryDTO> Query(JObject data)
        {
            data = rebuildFilter(data);
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVBSheetResultQueryDTO> QueryPrintData(JObject data)
        {
            data = rebuildFilter(data);
            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            data = rebuildFilter(data);
            return base.Export(data);
        }
        /// <summary>
        /// Returns null for any input instead of building a summary object.
        /// </summary>
        protected override ReportSumDTO<RptVBSheetResultQueryDTO> GetReportSum(JObject data)
        {
            return null;
        }
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data = rebuildFilter(data);
            return base.CreateReportSum(data);
        }
        private JObject rebuildFilter(JObject data)
        {
            // When Gvar is null the helper falls back to "0", false and an empty string instead of
            // throwing. A request that already holds one of these names still makes JObject.Add
            // throw.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar != null ? GlobalContext.Gvar.IsVipOnly : "0"));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar != null ? GlobalContext.Gvar.Sale_flag : false));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar != null ? GlobalContext.Gvar.Sale_id : string.Empty));
            return data;
        }
    }
}
