/*
 * Serves a report through BaseReportController, backed by RptMonthOnMonthBasisNoBranchAppService.
 * Every overridden action (Query, QueryPrintData, Export, CreateReportSum) appends IsVipOnly,
 * sale_flag and sale_id from GlobalContext.Gvar to the request before delegating to the base. Only
 * Query is marked HttpPost and wrapped by ValueAddedActionFilter with key vafunc_19.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 会员客户消费统计分析不按门店明细报表
    /// </summary>
    public class RptMonthOnMonthBasisNoBranchController : BaseReportController<RptMonthOnMonthBasisNoBranchDTO>
    {
        public RptMonthOnMonthBasisNoBranchController()
            : base(new RptMonthOnMonthBasisNoBranchAppService())
        {

        }
        [System.Web.Http.HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptMonthOnMonthBasisNoBranchDTO> Query(JObject data)
        {
            // data must not be null. A request that already has any of these three property names
            // makes JObject.Add throw, so the base never receives client-supplied values for them.
            data.Add(new JProperty("IsVipOnly", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptMonthOnMonthBasisNoBranchDTO> QueryPrintData(JObject data)
        {
            // The same three properties are added here as in Query, so print data is requested
            // with the same settings as the grid.
            data.Add(new JProperty("IsVipOnly", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_id));
            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            // Export likewise receives the three settings before the base builds the file.
            data.Add(new JProperty("IsVipOnly", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_flag)); 
            data.Add(new JProperty("sale_id", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_id));
            return base.Export(data);

        }
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            // The summary request carries the same settings, so it is computed on the same terms
            // as Query.
            data.Add(new JProperty("IsVipOnly", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
