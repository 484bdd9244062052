/*
 * Exposes size group records as HTTP endpoints through a generic base controller that is given a
 * ClothSizeGroupAppService. The two overrides turn a JSON query body into LINQ filter lists on
 * size_group_id, one for DTO queries and one for entity queries. The extra actions cast the
 * inherited BaseAS to ClothSizeGroupAppService to add sizes, delete one size from a group, and
 * page through a group's sizes, wrapping each outcome in a response DTO with a success flag and a
 * message.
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
    /// 尺码组控制器类
    /// </summary>
    public class ClothSizeGroupController : BaseInfoController<ClothSizeGroupDTO, ClothSizeGroupDetailDTO, t_bd_size_group>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ClothSizeGroupController()
            : base(new ClothSizeGroupAppService()) { }

        #region  继承的 CRUD 操作

        protected override List<Expression<Func<ClothSizeGroupDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            // Starts from an empty list, so a body without size_group_id produces no DTO filter.
            var whereLambda = new List<Expression<Func<ClothSizeGroupDTO, bool>>>();

            if (data != null && data["size_group_id"] != null)
            {
                // Trimmed before comparing, so " S01 " filters on "S01"; a whitespace-only value
                // adds no filter.
                string groupId = data["size_group_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(groupId))
                {
                    whereLambda.Add(t => t.size_group_id == groupId);
                }
            }

            return whereLambda;
        }

        protected override List<Expression<Func<t_bd_size_group, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Builds on the base class's filters and adds the size group condition on top of them.
            var whereLambda = base.CreateQueryEntityWhereExpression(data);

            if (data != null && data["size_group_id"] != null)
            {
                string groupId = data["size_group_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(groupId))
                {
                    whereLambda.Add(t => t.size_group_id == groupId);
                }
            }

            return whereLambda;
        }


        #endregion


        /// <summary>
        /// 保存新增尺码信息
        /// </summary>
        /// <returns></returns>
        public InsertResponseDTO<ClothSizeGroupDTO> AddSize([FromBody]JObject data)
        {
            // Size details are read from the body's "colors" key, the same key name the color
            // group endpoint uses; without it the action returns a failure and does not call the
            // service.
            if (data != null && data["colors"] != null)
            {
                var details = data["colors"].ToObject<IList<ClothSizeGroupDetailDTO>>();
                // Relies on BaseAS being the ClothSizeGroupAppService passed to the base
                // constructor.
                var self = BaseAS as ClothSizeGroupAppService;
                ClothSizeGroupDTO result = self.AddSize(details);

                return new InsertResponseDTO<ClothSizeGroupDTO>
                {
                    Data = result,
                    success = true
                };
            }
            else
                return new InsertResponseDTO<ClothSizeGroupDTO>
                {
                    success = false,
                    message = "参数错误"
                };
        }

        /// <summary>
        /// 删除尺码信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public DeleteResponseDTO DeleteSize([FromBody]JObject data)
        {
            // Both sizeId and sizeGroupId are required, and each missing key gets its own message.
            if (data["sizeId"] == null)
            {
                return new DeleteResponseDTO { success = false, message = "参数sizeId不能为空" };
            }
            if (data["sizeGroupId"] == null)
            {
                return new DeleteResponseDTO { success = false, message = "参数sizeGroupId不能为空" };
            }

            var message = string.Empty;
            var self = BaseAS as ClothSizeGroupAppService;
            // The boolean result becomes success, and the service's ref message is returned as it
            // was set.
            var result = self.DeleteSize(data["sizeId"].ToObject<string>(), data["sizeGroupId"].ToObject<string>(), ref message);

            return new DeleteResponseDTO { success = result, message = message };
        }

        /// <summary>
        /// 获取尺码组明细数据
        /// 尺码
        /// </summary>
        /// <returns></returns>
        public GridResponseDTO<ClothSizeGroupDetailDTO> LoadGroupDetailData([FromBody]JObject data)
        {
            GridResponseDTO<ClothSizeGroupDetailDTO> response = new GridResponseDTO<ClothSizeGroupDetailDTO>();
            try
            {
                var self = BaseAS as ClothSizeGroupAppService;
                // No sizeGroupId means a successful empty grid with total 0, returned before rows
                // and page are checked.
                if (data["sizeGroupId"] == null)
                {
                    response.success = true;
                    response.total = 0;
                    response.rows = new List<ClothSizeGroupDetailDTO>();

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

                string groupId = data["sizeGroupId"].ToObject<string>();
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll true replaces rows and page with null, though both keys must still be
                // present to reach this line.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll) { rows = null; page = null; }

                int total = 0;
                // The out total is copied to the response independently of how many items come
                // back.
                var items = self.LoadGroupDetailData(groupId, page, rows, true, out total);
                response.success = true;
                response.total = total;

                // Adds to the response's existing rows list; a null or empty result leaves it as
                // it was.
                if (items != null && items.Any()) response.rows.AddRange(items);

                return response;
            }
            catch (Exception ex)
            {
                // Any exception becomes a failed response carrying the exception message.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
    }
}
