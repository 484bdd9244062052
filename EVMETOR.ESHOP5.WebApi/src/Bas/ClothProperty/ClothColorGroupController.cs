/*
 * Exposes color group records as HTTP endpoints through a generic base controller that is given a
 * ClothColorGroupAppService. The two overrides turn a JSON query body into lists of LINQ filters,
 * one list for DTO queries and one for entity queries. The extra actions cast the inherited BaseAS
 * to ClothColorGroupAppService to add colors, delete one color from a group, and page through a
 * group's colors. Each action wraps its outcome in a response DTO that carries a success flag and
 * a message.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Bas.ClothProperty;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
namespace EVMETOR.ESHOP5.WebApi.Bas.ClothProperty
{
    /// <summary>
    /// 色组控制器类
    /// </summary>
    public class ClothColorGroupController : BaseInfoController<ClothColorGroupDTO,ClothColorGroupDetailDTO,t_bd_color_group>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ClothColorGroupController()
            : base(new ClothColorGroupAppService()) { }

        #region  继承的 CRUD 操作

        protected override List<Expression<Func<ClothColorGroupDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            // Starts from an empty list, so a body without color_group_id produces no filter at
            // all.
            var whereLambda = new List<Expression<Func<ClothColorGroupDTO, bool>>>();

            if (data != null && data["color_group_id"] != null)
            {
                // Trimming means " G01 " filters on "G01"; a value that is only whitespace trims
                // to empty and adds no filter.
                string groupId = data["color_group_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(groupId))
                {
                    whereLambda.Add(t => t.color_group_id == groupId);
                }
            }

            return whereLambda;
        }

        protected override List<Expression<Func<t_bd_color_group, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
           
            // Starts from the base class's list, so the group condition is added to whatever
            // filters the base already supplies.
            var whereLambda = base.CreateQueryEntityWhereExpression(data);

            if (data != null && data["color_group_id"] != null)
            {
                string groupId = data["color_group_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(groupId))
                {
                    whereLambda.Add(t => t.color_group_id == groupId);
                }
            }

            return whereLambda;
        }


        #endregion


        /// <summary>
        /// 保存新增颜色信息
        /// </summary>
        /// <returns></returns>
        public InsertResponseDTO<ClothColorGroupDTO> AddColor([FromBody]JObject data)
        {
            // A missing body or a missing "colors" key returns a failure response with no Data,
            // and the service is not called.
            if (data != null && data["colors"] != null)
            {
                // Deserializes the "colors" array into detail DTOs; the group DTO the service
                // returns becomes the response Data.
                var details = data["colors"].ToObject<IList<ClothColorGroupDetailDTO>>();
                // The constructor hands the base a ClothColorGroupAppService, and this cast
                // expects BaseAS to be that service.
                var self = BaseAS as ClothColorGroupAppService;
                ClothColorGroupDTO result = self.AddColor(details);

                return new InsertResponseDTO<ClothColorGroupDTO>
                {
                    Data = result,
                    success = true
                };
            }
            else
                return new InsertResponseDTO<ClothColorGroupDTO>
                {
                    success = false,
                    message = "参数错误"
                };
        }

        /// <summary>
        /// 删除颜色信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public DeleteResponseDTO DeleteColor([FromBody]JObject data)
        {
            // Both ids are required, and each missing key gets its own message naming that
            // parameter.
            if (data["colorId"] == null)
            {
                return new DeleteResponseDTO { success = false, message = "参数colorId不能为空" };
            }
            if (data["colorGroupId"] == null)
            {
                return new DeleteResponseDTO { success = false, message = "参数colorGroupId不能为空" };
            }

            var message = string.Empty;
            var self = BaseAS as ClothColorGroupAppService;
            // The service reports success as its return value and fills message through ref; both
            // are passed back to the caller unchanged.
            var result = self.DeleteColor(data["colorId"].ToObject<string>(), data["colorGroupId"].ToObject<string>(), ref message);

            return new DeleteResponseDTO { success = result, message = message };
        }

        /// <summary>
        /// 获取颜色组明细数据
        /// 颜色
        /// </summary>
        /// <returns></returns>
        public GridResponseDTO<ClothColorGroupDetailDTO> LoadGroupDetailData([FromBody]JObject data)
        {
            GridResponseDTO<ClothColorGroupDetailDTO> response = new GridResponseDTO<ClothColorGroupDetailDTO>();
            try
            {
                var self = BaseAS as ClothColorGroupAppService;
                // A request without colorGroupId counts as a successful empty grid with total 0,
                // and rows and page are not checked.
                if (data["colorGroupId"] == null)
                {
                    response.success = true;
                    response.total = 0;
                    response.rows = new List<ClothColorGroupDetailDTO>();

                    return response;
                }

                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "rows");
                    return response;
                }
                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "page");
                    return response;
                }

                string groupId = data["colorGroupId"].ToObject<string>();
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // When loadAll is true, rows and page must still be present but null is passed for
                // both; e.g. rows 20, page 3 and loadAll true send null and null.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll) { rows = null; page = null; }

                int total = 0;
                // total is filled through the out parameter and copied to the response separately
                // from the returned items.
                var items = self.LoadGroupDetailData(groupId, page, rows, true, out total);
                response.success = true;
                response.total = total;

                // Appends to the rows list already on the new response, so a null or empty result
                // leaves that list as it was created.
                if (items != null && items.Any()) response.rows.AddRange(items);

                return response;
            }
            catch (Exception ex)
            {
                // Any exception becomes a failed response that carries the exception message
                // instead of propagating.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
    }
}
