/*
 * Adds the global IsVipOnly, sale_flag and sale_id values from GlobalContext.Gvar to both the JSON
 * query and the PDF export parameters, so the listed results and the printed output use the same
 * extra conditions. The print template path is also fixed here. All other report behaviour comes
 * from BasePhoneReportController.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptSaleManPerAnalysisController : BasePhoneReportController<RptSaleManPerAnalysisDTO>
    {
        public RptSaleManPerAnalysisController()
            : base(new RptSaleManPerAnalysisAppservice())
        {

        }
        /// <summary>
        /// 更改原Query方法使其附加会员及营业员查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptSaleManPerAnalysisDTO> Query(JObject data)
        {
            // JObject.Add throws ArgumentException when the body already has a property with that
            // name, so a client that sends its own "sale_id" gets a failed request instead of an
            // override. These properties must be added before base.Query reads the object.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        /// <summary>
        /// 打印配置
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected override Dictionary<string, object> ExportPdfParameter(HttpRequest request)
        {
            var param = base.ExportPdfParameter(request);
            // Each of the four request values becomes an empty string when the key is absent or
            // its value is null, so the template always receives all four keys.
            var keys = request.Params.AllKeys;

            param.Add("branch_no", (keys.Contains("branch_no") && request.Params["branch_no"] != null) ? request.Params["branch_no"].ToString() : "");
            param.Add("sale_man", (keys.Contains("sale_man") && request.Params["sale_man"] != null) ? request.Params["sale_man"].ToString() : "");
            param.Add("beginDate", (keys.Contains("beginDate") && request.Params["beginDate"] != null) ? request.Params["beginDate"].ToString() : "");
            param.Add("endDate", (keys.Contains("endDate") && request.Params["endDate"] != null) ? request.Params["endDate"].ToString() : "");
            // The global settings are added as their own objects, without string conversion,
            // unlike the request values above.
            param.Add("IsVipOnly",GlobalContext.Gvar.IsVipOnly);
            param.Add("sale_flag",GlobalContext.Gvar.Sale_flag);
            param.Add("sale_id",GlobalContext.Gvar.Sale_id);
            return param;
        }

        /// <summary>
        /// Template path that this report returns for PDF export.
        /// </summary>
        protected override string ExportPdfPath()
        {
            return "Print/Phone/Rpt/RptSaleManPerAnalysis.html";
        }
    }
}
