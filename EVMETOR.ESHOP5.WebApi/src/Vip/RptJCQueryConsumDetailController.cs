/*
 * Serves the consumption detail report. Each of the four actions appends IsVipOnly, sale_flag and
 * sale_id from GlobalContext.Gvar to the incoming JSON, then calls the same-named
 * BaseReportController method. All four therefore send identically scoped criteria to the
 * RptJCQueryConsumDetailAppService given to the base.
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
    /// 消耗查询明细报表
    /// </summary>
    public class RptJCQueryConsumDetailController : BaseReportController<RptJCQueryConsumDetailDTO>
    {
        /// <summary>
        /// The controller keeps no reference to this service; all work goes through the base
        /// methods.
        /// </summary>
        public RptJCQueryConsumDetailController() : base(new RptJCQueryConsumDetailAppService()) { }


        /// <summary>
        /// Unlike the marketing effect reports, this Query carries no value-added filter.
        /// </summary>
        public override GridResponseDTO<RptJCQueryConsumDetailDTO> Query([FromBody] JObject data)
        {
            // JObject.Add throws on an existing property name, so a body already carrying any of
            // these three keys fails before reaching the base.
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
        public override QueryListResponseDTO<RptJCQueryConsumDetailDTO> QueryPrintData([FromBody] JObject data)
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
