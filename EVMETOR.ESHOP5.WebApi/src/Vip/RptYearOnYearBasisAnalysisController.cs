/*
 * Serves the branch year-on-year report through the shared report controller and adds three values
 * to every request. Query, QueryPrintData, Export and CreateReportSum each copy Gvar.IsVipOnly,
 * Gvar.Sale_flag and Gvar.Sale_id into the incoming JObject, then call the same base method. Gvar
 * is reached through the static import of GlobalContext, so all four actions send the same filter
 * values. JObject.Add throws if the request already holds any of those keys, so clients must not
 * send them.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Service.Core;
using System.Web.Http;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    ///<summary>
    ///分店同比分析控制器
    ///</summary>	
    public class RptYearOnYearBasisAnalysisController : BaseReportController<RptYearOnYearBasisAnalysisDTO>
    {
        /// <summary>
        /// In this controller, only Query carries HttpPost and the value-added filter.
        /// </summary>
        public RptYearOnYearBasisAnalysisController() : base(new RptYearOnYearBasisAnalysisAppService()) { }
        /// <summary>
        /// 重写Query方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        [HttpPost]
        public override GridResponseDTO<RptYearOnYearBasisAnalysisDTO> Query(JObject data)
        { 
            // All four actions add the same three keys, so any new action needs these lines too,
            // or its request will lack them.
            data.Add("IsVipOnly", Gvar.IsVipOnly);
            data.Add("sale_flag", Gvar.Sale_flag);
            data.Add("sale_id", Gvar.Sale_id);
            return base.Query(data);
        }
        /// <summary>
        /// 导出数据（含明细）
        /// </summary>
        /// <param name="data">平台参数</param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptYearOnYearBasisAnalysisDTO> QueryPrintData(JObject data)
        {
            data.Add("IsVipOnly", Gvar.IsVipOnly);
            data.Add("sale_flag", Gvar.Sale_flag);
            data.Add("sale_id", Gvar.Sale_id);
            return base.QueryPrintData(data);
        }
        /// <summary>
        /// 重写汇总Query方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add("IsVipOnly", Gvar.IsVipOnly);
            data.Add("sale_flag", Gvar.Sale_flag);
            data.Add("sale_id", Gvar.Sale_id);
            return base.Export(data);
        }

        /// <summary>
        /// 汇总数据（含汇总上传文件）
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add("IsVipOnly", Gvar.IsVipOnly);
            data.Add("sale_flag", Gvar.Sale_flag);
            data.Add("sale_id", Gvar.Sale_id);
            return base.CreateReportSum(data);
        }
    }
}
