/*
 * Report controller for the detail report that adds two batch actions, batchStored and batchStop.
 * Each action reads a list of strings from the request's data property and passes it, with
 * CurrentOperId, to the method of the same name on the app service. That method returns a bool and
 * gives a message through an out parameter. The message is copied into the response whether or not
 * the call succeeded, and any exception inside the action becomes success = false with the
 * exception text.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipFenxiaoTichengQueryExtTichengDetailController : BaseReportController<RptVipFenxiaoTichengQueryExtTichengDetailDTO>
    {
        /// <summary>
        /// Casts BaseAS to this controller's app service type with as, so it yields null instead of
        /// throwing if BaseAS holds another type.
        /// </summary>
        RptVipFenxiaoTichengQueryExtTichengDetailAppService AS { get { return BaseAS as RptVipFenxiaoTichengQueryExtTichengDetailAppService; } }
        public RptVipFenxiaoTichengQueryExtTichengDetailController()
            : base(new RptVipFenxiaoTichengQueryExtTichengDetailAppService())
        {

        }

        public SaveResponseDTO<RptVipFenxiaoTichengQueryExtTichengDetailDTO> batchStored(JObject data)
        {
            var response = new SaveResponseDTO<RptVipFenxiaoTichengQueryExtTichengDetailDTO>();
            try
            {
                if (data["data"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                // data must be a JSON array whose items convert to strings, e.g. ["A1","A2"].
                // Anything else throws in ToObject and ends in the catch.
                List<string> items = data["data"].ToObject<List<string>>();
                string msg = "";
                bool result = AS.batchStored(items, CurrentOperId, out msg);
                if (!result)
                {
                    response.success = false;
                    response.message = msg;
                }
                response.message = msg;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        public SaveResponseDTO<RptVipFenxiaoTichengQueryExtTichengDetailDTO> batchStop(JObject data)
        {
            var response = new SaveResponseDTO<RptVipFenxiaoTichengQueryExtTichengDetailDTO>();
            try
            {
                if (data["data"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                // Same contract as batchStored: on a false result success is cleared, and msg
                // becomes the message either way.
                List<string> items = data["data"].ToObject<List<string>>();
                string msg = "";
                bool result = AS.batchStop(items, CurrentOperId, out msg);
                if (!result)
                {
                    response.success = false;
                    response.message = msg;
                }
                response.message = msg;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }
    }
}
