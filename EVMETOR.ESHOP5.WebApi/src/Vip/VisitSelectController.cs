/*
 * Serves the VIP visit selection report through BaseReportController, backed by
 * VisitSelectAppService, and adds one custom endpoint. Before delegating to the base class, each
 * of the four inherited report calls adds IsVipOnly, sale_flag and sale_id from GlobalContext.Gvar
 * to the request. QuerySubjectDetails reads subject_no from the posted body and asks the service
 * for that subject's detail subjects. It returns a JObject with a success flag plus either details
 * or a message, and errors come back in that object instead of as an exception.
 */
using Newtonsoft.Json.Linq;
using Evmetor.Payments;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class VisitSelectController : BaseReportController<VisitSelectDTO>
    {
        public VisitSelectController() : base(new VisitSelectAppService())
        {
        }

        public override GridResponseDTO<VisitSelectDTO> Query(JObject data)
        {
            // If the client already sent any of these three keys, JObject.Add throws, so these
            // names cannot come from the request body.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id",   GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        public override QueryListResponseDTO<VisitSelectDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id",   GlobalContext.Gvar.Sale_id));
            return base.QueryPrintData(data);
        }

        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id",   GlobalContext.Gvar.Sale_id));
            return base.Export(data);
        }

        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id",   GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }

        #region 自訂
        
        [HttpPost]
        public JObject QuerySubjectDetails([FromBody] JObject data)
        {
            // The result is created before the try block so that the catch block can still fill it
            // with the failure message.
            JObject result = new JObject();;
            try
            {
                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }
                // Only an absent subject_no key is rejected here; Message.ArgNull is formatted
                // with the argument name to build the message text.
                if (data["subject_no"] == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "subject_no")));
                    return result;
                }
                string subject_no                 = data["subject_no"].ToObject<string>();
                // The cast throws InvalidCastException if ReportAS is not a VisitSelectAppService,
                // and the catch below turns that into a failure response.
                List<string> detailSubjects       = ((VisitSelectAppService)ReportAS).QuerySubjectDetails(subject_no);

                result.Add(new JProperty("success", true));
                // The list is written as a JSON array, giving a body like
                // {"success":true,"details":[...]}.
                result.Add(new JProperty("details", detailSubjects));
                return result;
            }
            catch(Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", ex.Message));
                return result;
            }
        }
        #endregion
    }
}
