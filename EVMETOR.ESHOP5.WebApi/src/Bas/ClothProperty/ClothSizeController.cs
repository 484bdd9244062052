/*
 * Serves size-code records through the base info controller, which is built with a
 * ClothSizeAppService and uses the two filter overrides here to narrow its queries. The DTO filter
 * either searches by a free-text query or matches an exact size_id. The entity filter extends the
 * base filters with size_id. ValidClothSize checks only that the body and size_id are present.
 * QueryById fetches one size detail through the app service and reports a not-found message when
 * the service returns null. All three request-handling methods catch exceptions and return them as
 * failed responses.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Bas.ClothProperty;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using EVMETOR.ISHOP4;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ISHOP4.WEBSERVICE;


namespace EVMETOR.ESHOP5.WebApi.Bas.ClothProperty
{
    public class ClothSizeController : BaseInfoController<ClothSizeDTO, ClothSizeDetailDTO, t_bd_size_code>
    {
        private GridCommonAppService _gridAS;
        private SysSettingService _sys;
        public ClothSizeController()
            : base(new EVMETOR.ESHOP5.Application.Bas.ClothProperty.ClothSizeAppService())
        {
            _gridAS = new GridCommonAppService();
            _sys = new SysSettingService();
        }

        protected override List<Expression<Func<ClothSizeDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            List<Expression<Func<ClothSizeDTO, bool>>> whereExpressionList = new List<Expression<Func<ClothSizeDTO, bool>>>();
            // Like the branch below, this line checks data for null, so a null body yields no
            // filters.
            if (data != null && data["query"] != null)
            {
                // The query field takes priority: size_id is read in an else-if branch, so any
                // query field, even one that trims to empty, suppresses the size_id filter;
                // {"query":" ","size_id":"M"} yields no filters at all.
                string keyWord = data["query"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(keyWord))
                {
                    // Partial match on either id or name, so "X" matches size_id "XL" as well as
                    // any size name containing "X".
                    whereExpressionList.Add(t => t.size_id.Contains(keyWord) || t.size_name.Contains(keyWord));
                }
            }
            else if(data != null && data["size_id"]!=null)
            {
                string sizeId = data["size_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(sizeId))
                {
                    // Exact match on the trimmed id, so " M " filters to size_id "M".
                    whereExpressionList.Add(t=>t.size_id==sizeId);
                }
            }
            return whereExpressionList;
        }

        protected override List<Expression<Func<t_bd_size_code, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Begins from the base controller's entity filters and appends the size_id match, so
            // conditions added by the base still apply.
            List<Expression<Func<t_bd_size_code, bool>>> whereExpressionList = base.CreateQueryEntityWhereExpression(data);
            if (data != null && data["size_id"] != null)
            {
                string sizeId = data["size_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(sizeId))
                {
                    whereExpressionList.Add(t => t.size_id == sizeId);
                }
            }
            return whereExpressionList;
        }
        [HttpPost]
        public QueryOneResponseDTO<ClothSizeDTO> ValidClothSize([FromBody]JObject data)
        {
            var response = new QueryOneResponseDTO<ClothSizeDTO>();
            try
            {
                // Only the presence of fields is checked; a body that contains size_id reaches the
                // final return without any lookup.
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["size_id"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "size_id");
                    return response;
                }

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        [HttpPost]
        public QueryOneResponseDTO<ClothSizeDetailDTO> QueryById([FromBody]JObject data)
        {
            var response = new QueryOneResponseDTO<ClothSizeDetailDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["id"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "id");
                    return response;
                }
                // The trimmed value is used only for the emptiness check; the id passed to
                // QueryById keeps any surrounding spaces.
                string id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    response.success = false;
                    response.message = string.Format("请输入尺码编码！", id);
                    return response;
                }
                // Relies on BaseAS being the ClothSizeAppService given in the constructor, since
                // QueryById is called on that type.
                var entity = (BaseAS as ClothSizeAppService).QueryById(id);
                if (entity != null)
                {
                    // A found entity gives count 1; a miss gives count 0, null data and a message
                    // naming the id that was looked up.
                    response.success = true;
                    response.data = entity;
                    response.count = 1;
                }
                else
                {
                    response.success = false;
                    response.data = null;
                    response.count = 0;
                    response.message = string.Format("尺码【{0}】不存在！", id);
                }
                return response;
            }
            catch (Exception ex)
            {
                // Exceptions, including any raised by the lookup, are returned as a failed
                // response carrying their message.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
    }
}
