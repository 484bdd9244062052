/*
 * Serves colour-code lookups. The two filter builders turn the posted JSON into lists of predicate
 * expressions for the base controller, one list for the DTO query and one for the entity query.
 * QueryById fetches one colour's detail through the colour app service. In the DTO filter, a
 * "query" value takes precedence over "color_id". Each endpoint catches exceptions and reports
 * them through the response's success and message fields instead of throwing.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Bas.ClothProperty;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Bas.ClothProperty
{
    /// <summary>
    /// 花色编码Controller
    /// </summary>
    public class ClothColorController : BaseInfoController<ClothColorDTO, ClothColorDetailDTO, t_bd_color_code>
    {
        private GridCommonAppService _gridAS;
        private SysSettingService _sys;
        /// <summary>
        /// Colour lookups with a free-text query, id filtering and single-item fetch.
        /// </summary>
        public ClothColorController() : base(new ClothColorAppService())
        {
            _gridAS = new GridCommonAppService();
            _sys = new SysSettingService();
        }
        /// <summary>
        /// Returns an empty list when neither key is sent, which adds no condition to the DTO
        /// query.
        /// </summary>
        protected override List<Expression<Func<ClothColorDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            var expList = new List<Expression<Func<ClothColorDTO, bool>>>();

            //空格模糊搜索
            if (data != null && data["query"] != null)
            {
                // Trimming means a query of only spaces adds no condition: " " becomes "" and is
                // skipped.
                var keyWord = data["query"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(keyWord))
                {
                    // Matches when the text appears anywhere in the id or name, so "RE" matches an
                    // id such as "RED01".
                    expList.Add(t => t.color_id.Contains(keyWord) || t.color_name.Contains(keyWord));
                }
            }
            else if (data != null && data["color_id"] != null)
            {
                // Reached only when no "query" key is sent at all. A "query" key that trims to
                // empty still prevents this exact-id filter.
                var colorId = data["color_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(colorId))
                {
                    expList.Add(t => t.color_id == colorId);
                }
            }

            return expList;
        }
        protected override List<Expression<Func<t_bd_color_code, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Unlike the DTO filter, the entity filter applies color_id whether or not a query is
            // present.
            var expList = base.CreateQueryEntityWhereExpression(data);
            // The list starts from the inherited entity filters, and the exact id match is
            // appended to them, so all conditions apply together.
            if (data != null && data["color_id"] != null)
            {
                var colorId = data["color_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(colorId))
                {
                    expList.Add(t => t.color_id == colorId);
                }
            }
            return expList;
        }

        /// <summary>
        /// Succeeds only when both the data and the color_id are present. Any other outcome reports
        /// failure with a message.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<ClothColorDTO> ValidClothColour([FromBody]JObject data)
        {
            // The response starts with its default field values and is filled in only on the
            // failure paths below.
            var queryResult = new QueryOneResponseDTO<ClothColorDTO>();
            try
            {
                if (data == null)
                {
                    queryResult.success = false;
                    queryResult.message = string.Format(Message.ArgNull, "data");
                    return queryResult;
                }
                if (data["color_id"] == null)
                {
                    queryResult.success = false;
                    queryResult.message = string.Format(Message.ArgNull, "color_id");
                    return queryResult;
                }
                // With both data and color_id present, the response is returned as constructed,
                // without any lookup being run.
                return queryResult;
            }
            catch (Exception ex)
            {
                queryResult.success = false;
                queryResult.message = ex.Message;
                return queryResult;
            }
        }

        [HttpPost]
        public QueryOneResponseDTO<ClothColorDetailDTO> QueryById([FromBody]JObject data)
        {
            var queryResult = new QueryOneResponseDTO<ClothColorDetailDTO>();
            try
            {
                if (data == null)
                {
                    queryResult.success = false;
                    queryResult.message = string.Format(Message.ArgNull, "data");
                    return queryResult;
                }
                if (data["id"] == null)
                {
                    queryResult.success = false;
                    queryResult.message = string.Format(Message.ArgNull, "id");
                    return queryResult;
                }
                var id = data["id"].ToObject<string>();
                // The id is checked after trimming but looked up untrimmed, so surrounding spaces
                // are passed to the query.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    queryResult.success = false;
                    // The format string has no placeholder, so the id argument is never shown in
                    // the message.
                    queryResult.message = string.Format("请输入花色编码！", id);
                    return queryResult;
                }
                // The cast depends on the constructor passing a ClothColorAppService to the base
                // class. Any other service type would make this null and throw, which the catch
                // below turns into a failure message.
                var result = (BaseAS as ClothColorAppService).QueryById(id);

                // A missing colour reports failure with a count of 0, so callers can tell it apart
                // from an error.
                if (result != null)
                {
                    queryResult.success = true;
                    queryResult.data = result;
                    queryResult.count = 1;
                    return queryResult;
                }
                else
                {
                    queryResult.success = false;
                    queryResult.data = null;
                    queryResult.count = 0;
                    queryResult.message = string.Format("花色【{0}】不存在！", id);
                    return queryResult;
                }
            }
            catch (Exception ex)
            {
                // The raw exception message is passed to the caller as the failure message.
                queryResult.success = false;
                queryResult.message = ex.Message;
                return queryResult;
            }
        }

    }
}
