/*
 * Serves the PLUS-member query report over Web API. The constructor hands a new
 * RptVipPlusQueryAppService to BaseReportController. Query, CreateReportSum, QueryPrintData and
 * Export are overridden only to append three Gvar values to the request object before the base
 * method runs. StopPlus is an extra POST action: it checks the body, reads cardId and forwards it
 * to the same service through the AS property. It turns service exceptions into success=false
 * carrying the exception text instead of letting them escape.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipPlusQueryController : BaseReportController<RptVipPlusQueryDTO>
    {
        /// <summary>
        /// Reads the service back out of BaseAS with an as-cast, which yields null instead of
        /// throwing when BaseAS holds another type; the constructor supplies the matching type.
        /// </summary>
        private RptVipPlusQueryAppService AS
        {
            get { return BaseAS as RptVipPlusQueryAppService; }
        }

        public RptVipPlusQueryController()
            : base(new RptVipPlusQueryAppService())
        {

        }
        /// <summary>
        /// 重写父类方法，加默认查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptVipPlusQueryDTO> Query(JObject data)
        {
            // Mutates the caller's JObject in place. JObject.Add throws if the body already has
            // IsVipOnly, sale_flag or sale_id, so these keys always come from Gvar, never from the
            // client.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));

            return base.Query(data);
        }
        /// <summary>
        /// 重写父类方法，加默认查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            // Report-sum generation gets the same three keys as Query.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));

            return base.CreateReportSum(data);
        }
        /// <summary>
        /// 重写父类方法，加默认查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptVipPlusQueryDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));

            return base.QueryPrintData(data);
        }
        /// <summary>
        /// 重写父类方法，加默认查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));

            return base.Export(data);
        }
        [HttpPost]
        public BaseResponseDTO StopPlus([FromBody]JObject data)
        {
            BaseResponseDTO resultDTO = new BaseResponseDTO();

            #region 参数验证

            // A missing body or a missing cardId key returns early with success=false and
            // Message.ArgNull formatted with that parameter's name.
            if (data == null)
            {
                resultDTO.success = false;
                resultDTO.message = string.Format(Message.ArgNull, "data");
                return resultDTO;
            }

            if (data["cardId"] == null)
            {
                resultDTO.success = false;
                resultDTO.message = string.Format(Message.ArgNull, "cardId");
                return resultDTO;
            }

            #endregion

            string cardId = data["cardId"].ToObject<string>();

            try
            {
                bool stopResult = AS.StopPlus(cardId);
                // On true the DTO goes back untouched, so success stays at whatever
                // BaseResponseDTO starts with.
                if (!stopResult)
                {
                    resultDTO.success = false;
                    resultDTO.message = "终止PLUS会员失败！";
                }

                return resultDTO;
            }
            catch (Exception ex)
            {
                resultDTO.success = false;
                resultDTO.message = ex.Message;

                return resultDTO;
            }
        }
    }
}
