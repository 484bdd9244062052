/*
 * Serves the report of predicted milk-use days by goods. Each of the four actions adds IsVipOnly,
 * sale_flag and sale_id from GlobalContext.Gvar to the request criteria and then hands the object
 * to the matching BaseReportController method. The same scoping reaches query, print, export and
 * sum alike.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
using System.Web.Http;
using System.Web.Http.Description;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 按商品设定预测用奶天数统计报表
    /// </summary>
    public class RptGoodsUseDaysTSController : BaseReportController<RptGoodsUseDaysTSDTO>
    {
        /// <summary>
        /// The application service instance is handed to the base class, which the overrides reach
        /// through their base calls.
        /// </summary>
        public RptGoodsUseDaysTSController() : base(new RptGoodsUseDaysTSAppService()) { }


        /// <summary>
        /// This Query has no value-added filter attribute.
        /// </summary>
        public override GridResponseDTO<RptGoodsUseDaysTSDTO> Query([FromBody] JObject data)
        {
            // JObject.Add throws if the body already contains one of these names, so these keys
            // always come from GlobalContext.Gvar.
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
        public override QueryListResponseDTO<RptGoodsUseDaysTSDTO> QueryPrintData([FromBody] JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));

            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));

            return base.Export(data);
        }

        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
