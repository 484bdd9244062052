/*
 * Serves the score-gift summary report. Query, print, export and sum creation each append
 * IsVipOnly, sale_flag and sale_id from GlobalContext.Gvar to the request JSON. Each then calls
 * the matching base action with that modified object. The base class does the rest of the work
 * through the RptScoreGiftSumAppService given to its constructor.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptScoreGiftSumController : BaseReportController<RptScoreGiftSumDTO>
    {
        public RptScoreGiftSumController() : base(new RptScoreGiftSumAppService()) { }
        public override GridResponseDTO<RptScoreGiftSumDTO> Query(JObject data)
        {
            // These three appends run in the same order in every action. A request that already
            // has any of these names makes JObject.Add throw instead of replacing the value. A
            // null Gvar throws a NullReferenceException here.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptScoreGiftSumDTO> QueryPrintData(JObject data)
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
