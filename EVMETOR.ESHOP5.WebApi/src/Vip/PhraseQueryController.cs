/*
 * Serves POST endpoints for phrase (话术) maintenance and for automatic message settings. Each
 * action reads fields from a `JObject` body, passes them to `PhraseQueryAppService`, and turns the
 * service's boolean or list result into the `success`, `message`, `rows` or `data` fields of a
 * response DTO. The base report controller receives its own service instance, while this class's
 * actions use a second instance held in `_Phraseservvice`. Exceptions are turned into failure
 * messages except in `QueryMast` and `DeletePhreseSetting`, which have no try block.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;


namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class PhraseQueryController : BaseReportController<PhraseQueryDTO>
    {
        /// <summary>
        /// This instance is separate from the one handed to the base constructor. Every action in
        /// this class calls this one.
        /// </summary>
        PhraseQueryAppService _Phraseservvice;
        public PhraseQueryController() : base(new PhraseQueryAppService())
        {
            _Phraseservvice = new PhraseQueryAppService();
        }

        /// <summary>
        ///  话术查询获取数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<PhraseQueryDTO> QueryMast([FromBody] JObject data)
        {
            QueryListResponseDTO<PhraseQueryDTO> responseDTO = new QueryListResponseDTO<PhraseQueryDTO>();
            if (data == null)
            {
                responseDTO.success = false;
                responseDTO.message = string.Format(Message.ArgNull, "data");
                return responseDTO;
            }
            // A missing `id` becomes an empty string, and a failed `TryParse` leaves `lid` at 0.
            // So "12" queries 12, while "abc" or an absent id queries 0.
            string id = data["id"] == null ? "" : data["id"].ToObject<string>();
            int lid = 0;
            int.TryParse(id, out lid);
            List<PhraseQueryDTO> dto = _Phraseservvice.QueryMast(lid);
            // `success` is set to true only when at least one row comes back. A null or empty
            // result leaves both `success` and `data` untouched here.
            if (dto != null && dto.Count > 0)
            {
                responseDTO.data.AddRange(dto);
                responseDTO.success = true;
            }
            return responseDTO;
        }

        /// <summary>
        ///  保存 话术维护
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public SaveResponseDTO<PhraseQueryDTO> SaveData([FromBody]JObject data)
        {
            SaveResponseDTO<PhraseQueryDTO> responseDTO = new SaveResponseDTO<PhraseQueryDTO>();
            bool isExist = true;
            try
            {
                if (data == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "data");
                    return responseDTO;
                }

                // The record is read from the `Master` key. If that key is missing, calling
                // `ToObject` on null throws, and the catch below returns the exception message.
                PhraseQueryDTO dto = data["Master"].ToObject<PhraseQueryDTO>();
                // The id is compared as text, so an id of 0 (or "0") means insert and any other
                // value means update.
                if (dto.id.ToString() == "0")//新增
                {
                    isExist = _Phraseservvice.AddPhraseSetting(dto);
                }
                else//修改
                {
                    isExist = _Phraseservvice.UpdatePhraseSetting(dto);
                }
                // The service's boolean is the only success signal; a false result gets the fixed
                // message "保存失败".
                if (isExist == true)
                {
                    responseDTO.success = true;
                }
                else
                {
                    responseDTO.success = false;
                    responseDTO.message = "保存失败";
                }
            }
            catch (Exception ex)
            {
                // The exception text goes back to the client as the message instead of being
                // thrown out of the action.
                responseDTO.success = false;
                responseDTO.message = ex.Message;
            }
            return responseDTO;
        }

        /// <summary>
        ///  话术维护获取备注信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<PhraseParamDTO> GetPhrasParam([FromBody] JObject data)
        {
            GridResponseDTO<PhraseParamDTO> responseDTO = new GridResponseDTO<PhraseParamDTO>();
            try
            {
                // `data` is not null-checked here, so a null body throws and is reported through
                // the catch. `loadAll` defaults to false when absent.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                string query = data["query"] == null ? "" : data["query"].ToString();
                // A null list from the service would make `AddRange` throw, which the catch also
                // turns into a failure response.
                List<PhraseParamDTO> phraseParamList = _Phraseservvice.GetPhrasParam(query);

                int total = 0;
                responseDTO.rows.AddRange(phraseParamList);
                // `total` is the row count only when `loadAll` is true. Otherwise it stays 0 even
                // though every row is returned; for example, 5 rows with `loadAll` false give
                // `total` 0 and 5 rows.
                if (loadAll)
                {
                    total = phraseParamList.Count;
                }
                responseDTO.total = total;
                return responseDTO;
            }
            catch (Exception ex)
            {
                responseDTO.success = false;
                responseDTO.message = ex.Message;
                return responseDTO;
            }
        }

        /// <summary>
        ///  话术查询 删除话术方式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public SaveResponseDTO<PhraseQueryDTO> DeletePhreseSetting([FromBody] JObject data)
        {
            SaveResponseDTO<PhraseQueryDTO> responseDTO = new SaveResponseDTO<PhraseQueryDTO>();
            bool isExist = true;

            if (data == null)
            {
                responseDTO.success = false;
                responseDTO.message = string.Format(Message.ArgNull, "data");
                return responseDTO;
            }

            // There is no try block, so a missing or non-integer `id` throws out of the action
            // instead of producing a failure DTO.
            int id = data["id"].ToObject<int>();
            isExist = _Phraseservvice.DeletePhreseSetting(id);

            // `success` mirrors the service result; only the failure branch adds the message
            // "删除失败".
            if (isExist == true)
            {
                responseDTO.success = isExist;
            }
            else
            {
                responseDTO.success = isExist;
                responseDTO.message = "删除失败";
            }
            return responseDTO;
        }



         #region 话术消息设置

        /// <summary>
        /// 话术消息设置查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<PhraseQueryDTO> GetPhrasMessing([FromBody] JObject data)
        {
            GridResponseDTO<PhraseQueryDTO> responseDTO = new GridResponseDTO<PhraseQueryDTO>();
            try
            {
                // `loadAll` is computed before the null check below, so it guards `data` itself to
                // avoid dereferencing null.
                bool loadAll = data != null && data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (data == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "data");
                    return responseDTO;
                }
                // `rows` and `page` must both be present, checked in this order, and each missing
                // key returns its own `ArgNull` message.
                if (data["rows"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "rows");
                    return responseDTO;
                }
                if (data["page"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "page");
                    return responseDTO;
                }

                // An absent `query` is passed to the service as an empty string.
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                List<PhraseQueryDTO> phraseParamList = _Phraseservvice.GetPhrasMessing(query);

                int total = 0;

                responseDTO.rows.AddRange(phraseParamList);
                // This follows the same rule as `GetPhrasParam`: `total` is filled in only when
                // `loadAll` is set.
                if (loadAll)
                {
                    total = phraseParamList.Count;
                }
                responseDTO.total = total;
                return responseDTO;
            }
            catch (Exception ex)
            {
                responseDTO.success = false;
                responseDTO.message = ex.Message;
                return responseDTO;
            }
        }

        /// <summary>
        /// 保存话术消息设置
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<AutoMessSettingDTO> SaveAutoMessSetting([FromBody]JObject data)
        {
            QueryOneResponseDTO<AutoMessSettingDTO> responseDTO = new QueryOneResponseDTO<AutoMessSettingDTO>();
            try
            {
                if (data == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "data");
                    return responseDTO;
                }
                // The setting is read from the `data` key inside the body. If that key is missing,
                // the call throws and the catch returns the exception message.
                AutoMessSettingDTO Model = data["data"].ToObject<AutoMessSettingDTO>();
                string reason = "";
                // `reason` carries the service's explanation on failure. On success nothing is set
                // here, and `data` in the response stays as constructed.
                bool result = _Phraseservvice.SaveAutoMessSetting(Model, out reason);
                if (!result)
                {
                    responseDTO.success = false;
                    responseDTO.message = reason;
                }
            }
            catch (Exception ex)
            {
                responseDTO.success = false;
                responseDTO.message = ex.Message;
            }
            return responseDTO;
        }

        /// <summary>
        /// 启动后台生成话术数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<AutoMessSettingDTO> Generate([FromBody]JObject data)
        {
            QueryOneResponseDTO<AutoMessSettingDTO> responseDTO = new QueryOneResponseDTO<AutoMessSettingDTO>();
            try
            {
                var reason = "";
                 // The request body is not read; generation depends only on the service. On
                 // failure, `reason` becomes the returned message.
                 bool result = _Phraseservvice.Generate(out reason);
                if (!result)
                {
                    responseDTO.success = false;
                    responseDTO.message = reason;
                }
            }
            catch (Exception ex)
            {
                responseDTO.success = false;
                responseDTO.message = ex.Message;
            }
            return responseDTO;
        }

        #endregion
    }
}
