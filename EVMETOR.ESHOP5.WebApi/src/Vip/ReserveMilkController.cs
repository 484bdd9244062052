/*
 * Handles the reserve-milk plan endpoints. Each action turns the JSON body into a ReserveMilkDTO,
 * replaces missing NotDeliveryWeek and DeliveryTime lists with empty ones, and calls
 * ReserveMilkAppService. Insert and Modify also pass the current operator and branch, and they get
 * error text back through a ref string. The other actions pass only the DTO or an id. Every action
 * wraps its work in try/catch and reports failure through the response's success and message
 * fields instead of letting exceptions escape.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.ModelBinding;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class ReserveMilkController : BaseDataController<ReserveMilkDTO, t_rm_vip_reserve_milk_plan>
    {
        /// <summary>
        /// Every action in this class calls this field, not the separate instance given to the base
        /// constructor.
        /// </summary>
        private ReserveMilkAppService service = new ReserveMilkAppService();
        public ReserveMilkController() : base(new ReserveMilkAppService()) { }

        [HttpPost]
        public override InsertResponseDTO<ReserveMilkDTO> Insert([FromBody] JObject data)
        {
            InsertResponseDTO<ReserveMilkDTO> result = new InsertResponseDTO<ReserveMilkDTO>();

            try
            {
                // A request with no body binds data to null; the method returns at once with
                // Message.ArgNull formatted with the name data.
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");

                    return result;
                }

                ReserveMilkDTO entity = data.ToObject<ReserveMilkDTO>();
                // Missing lists are replaced with empty ones so the service never receives these
                // two collections as null.
                if (entity.NotDeliveryWeek == null)
                {
                    entity.NotDeliveryWeek = new List<DayOfWeek>();
                }
                if (entity.DeliveryTime == null)
                {
                    entity.DeliveryTime = new List<DeliveryTime>();
                }
                string errMsg = "";
                // On failure the service returns null and leaves its reason in errMsg, which
                // becomes the response message; because errMsg starts empty, a null result without
                // a reason yields an empty message.
                ReserveMilkDTO rlt = service.Insert(entity, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref errMsg);
                if (rlt == null)
                {
                    result.success = false;
                    result.message = errMsg;

                    return result;
                }
                result.Data = rlt;


                return result;
            }
            catch (Exception e)
            {
                // Any exception from deserialising or from the service ends here, and only its
                // Message text reaches the caller.
                result.success = false;
                result.message = e.Message;

                return result;
            }
        }

        [HttpPost]
        public override QueryOneResponseDTO<ReserveMilkDTO> QueryEntity([FromBody] JObject data)
        {
            QueryOneResponseDTO<ReserveMilkDTO> result = new QueryOneResponseDTO<ReserveMilkDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // The JObject indexer returns null when the id key is absent, so a body without id
                // is rejected before any conversion.
                if(data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "参数id不能为空!");
                    return result;
                }
                // ToObject<int> throws for a value that cannot be read as an integer, and the
                // catch block below reports that exception.
                int id = data["id"].ToObject<int>();
                ReserveMilkDTO entity = service.QueryEntity(int.Parse(id.ToString()));
                result.data = entity;
                return result;
            }
            catch (Exception e)
            {
                result.success = false;
                result.message = e.Message;
                return result;
            }
        }


        [HttpPost]
        public override ModifyResponseDTO<ReserveMilkDTO> Modify([FromBody]JObject data)
        {
            ModifyResponseDTO<ReserveMilkDTO> result = new ModifyResponseDTO<ReserveMilkDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");

                    return result;
                }
                ReserveMilkDTO entity = data.ToObject<ReserveMilkDTO>();
                if (entity.NotDeliveryWeek == null)
                {
                    entity.NotDeliveryWeek = new List<DayOfWeek>();
                }
                if (entity.DeliveryTime == null)
                {
                    entity.DeliveryTime = new List<DeliveryTime>();
                }
                string errMsg = "";
                // Follows the same contract as Insert: operator and branch identity are passed
                // along, and a null result together with errMsg marks failure.
                ReserveMilkDTO rlt = service.Modify(entity, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref errMsg);
                if (rlt == null)
                {
                    result.success = false;
                    result.message = errMsg;

                    return result;
                }
                result.Data = rlt;


                return result;
            }
            catch (Exception e)
            {
                result.success = false;
                result.message = e.Message;

                return result;
            }
        }

        /// <summary>
        /// Takes the same normalised DTO but passes no operator, branch or error string; the DTO
        /// from the service is put straight into data with no null check.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<ReserveMilkDTO> GetTotalDeliveryDays([FromBody] JObject data)
        {
            QueryOneResponseDTO<ReserveMilkDTO> result = new QueryOneResponseDTO<ReserveMilkDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");

                    return result;
                }
                ReserveMilkDTO entity = data.ToObject<ReserveMilkDTO>();
                if (entity.NotDeliveryWeek == null)
                {
                    entity.NotDeliveryWeek = new List<DayOfWeek>();
                }
                if (entity.DeliveryTime == null)
                {
                    entity.DeliveryTime = new List<DeliveryTime>();
                }
                ReserveMilkDTO rlt = service.GetTotalDeliveryDays(entity);
                result.data = rlt;


                return result;
            }
            catch (Exception e)
            {
                result.success = false;
                result.message = e.Message;

                return result;
            }
        }

        [HttpPost]
        public QueryOneResponseDTO<ReserveMilkDTO> GetVipDeliveryZone([FromBody] JObject data)
        {
            QueryOneResponseDTO<ReserveMilkDTO> result = new QueryOneResponseDTO<ReserveMilkDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");

                    return result;
                }
                ReserveMilkDTO entity = data.ToObject<ReserveMilkDTO>();
                if (entity.NotDeliveryWeek == null)
                {
                    entity.NotDeliveryWeek = new List<DayOfWeek>();
                }
                if (entity.DeliveryTime == null)
                {
                    entity.DeliveryTime = new List<DeliveryTime>();
                }
                // The service result is used as the success flag itself and data is set to null,
                // so the caller learns the outcome only from success.
                var rlt = service.GetVipDeliveryZone(entity);
                result.success = rlt;
                result.data = null;


                return result;
            }
            catch (Exception e)
            {
                result.success = false;
                result.message = e.Message;

                return result;
            }
        }
    }
}
