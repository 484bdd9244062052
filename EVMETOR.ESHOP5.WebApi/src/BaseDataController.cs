/*
 * Generic Web API base that turns posted JSON into calls on a typed data app service and wraps
 * each outcome in a response DTO. Every action follows the same path: check the JObject for
 * required keys, convert the payload with ToObject, call the matching method on _dataAS, then copy
 * its result or error text into the response. Failures, including exceptions, come back as success
 * = false with a message instead of propagating out of the action. Sorting and single-entity
 * filters are left to subclasses through the two protected hooks at the end, which by default
 * supply nothing.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.WebApi
{
    public abstract class BaseDataController<TEntityDTO, TEntity> : BaseGridController
        where TEntityDTO : BaseEntityDTO
        where TEntity : BaseEntity
    {
        /// <summary>
        /// Holds the same service instance that is passed to the base grid controller, kept here
        /// under its generic type so the CRUD actions can call the typed LoadData, QueryEntity,
        /// Insert, Modify and Delete methods.
        /// </summary>
        private BaseDataAppService<TEntityDTO, TEntity> _dataAS;

        public BaseDataController(BaseDataAppService<TEntityDTO, TEntity> dataAS)
            : base(dataAS)
        {
            _dataAS = dataAS;
        }

        /// <summary>
        /// 获取实体数据
        /// 
        /// 以分页方式，不排序
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GridResponseDTO<TEntityDTO> LoadData([FromBody]JObject data)
        {
            GridResponseDTO<TEntityDTO> result = new GridResponseDTO<TEntityDTO>();
            try
            {
                // Keys are checked in the order data, rows, page, so only the first missing one is
                // named in the message.
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "rows");
                    return result;
                }
                if (data["page"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "page");
                    return result;
                }

                // Both rows and page must be present even when loadAll is set, because the checks
                // above run before loadAll is read.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // When loadAll is true both paging values are replaced with null before reaching
                // the service; for example {"rows":20,"page":2,"loadAll":true} passes page null
                // and rows null, while the same body without loadAll passes page 2 and rows 20.
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                // An absent query key leaves the filter as an empty string rather than null.
                string query = "";
                if (data != null && data["query"] != null)
                {
                    query = data["query"].ToObject<string>();
                }
                bool? asc;
                // Sorting comes only from the overridable hook; the default returns a null
                // expression with asc null, so the service is given no order.
                Expression<Func<TEntityDTO, object>> orderByExpression = CreateOrderByExpression(data, out asc);

                int total;
                // total is filled through the out parameter and is reported even when the returned
                // list is empty or null.
                List<TEntityDTO> dataList = _dataAS.LoadData(query, page, rows, orderByExpression, asc, out total);
                result.total = total;
                // Only a non-null, non-empty list is copied into rows, so an empty result leaves
                // rows as the DTO created it.
                if (dataList != null && dataList.Any())
                {
                    result.rows.AddRange(dataList);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions become an error response carrying the exception text, so the action
                // returns a body instead of throwing.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 查询某个实体对象
        /// 
        /// 通过主键查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryOneResponseDTO<TEntityDTO> QueryEntity([FromBody]JObject data)
        {
            QueryOneResponseDTO<TEntityDTO> result = new QueryOneResponseDTO<TEntityDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                // The filters come only from the overridable hook; unless a subclass overrides it,
                // the service receives null.
                List<Expression<Func<TEntity, bool>>> lambdaWhereList = CreateQueryEntityWhereExpression(data);

                //调用业务逻辑对实体进行查询
                TEntityDTO dto = _dataAS.QueryEntity(lambdaWhereList);
                result.data = dto;

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 新建数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual InsertResponseDTO<TEntityDTO> Insert([FromBody]JObject data)
        {
            InsertResponseDTO<TEntityDTO> result = new InsertResponseDTO<TEntityDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["entity"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "entity");
                    return result;
                }

                // Only the entity property is deserialized; any other keys in the body are
                // ignored.
                TEntityDTO entity = data["entity"].ToObject<TEntityDTO>();

                // err is filled by the service through the ref parameter, and the current operator
                // and branch values from the base controller are passed along with the entity.
                string err = "";
                //调用业务逻辑处理新建请求
                TEntityDTO newData = _dataAS.Insert(entity, this.CurrentOperId, this.CurrentOperName, this.CurrentBranchNo, this.CurrentBranchName, ref err);
                // A null return from the service means the insert was rejected, and the service's
                // err text becomes the message.
                if (newData == null)
                {
                    result.success = false;
                    result.message = err;
                    return result;
                }

                // On success the response carries the DTO returned by the service, not the one
                // deserialized from the request.
                result.Data = newData;

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 修改数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual ModifyResponseDTO<TEntityDTO> Modify([FromBody]JObject data)
        {
            ModifyResponseDTO<TEntityDTO> result = new ModifyResponseDTO<TEntityDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["entity"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "entity");
                    return result;
                }
                TEntityDTO entity = data["entity"].ToObject<TEntityDTO>();

                string err = "";
                //调用业务逻辑处理修改请求
                TEntityDTO modifiedData = _dataAS.Modify(entity, this.CurrentOperId, this.CurrentOperName, this.CurrentBranchNo, this.CurrentBranchName, ref err);
                // As with Insert, null from the service marks failure and err supplies the reason.
                if (modifiedData == null)
                {
                    result.success = false;
                    result.message = err;
                    return result;
                }
                // The returned DTO is the service's version after the change.
                result.Data = modifiedData;

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public virtual void Delete([FromBody]JObject data)
        { 
        }

        /// <summary>
        /// 删除实体
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual BaseResponseDTO DeleteEntity([FromBody]JObject data)
        {
            BaseResponseDTO result = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["entity"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "entity");
                    return result;
                }
                TEntityDTO entity = data["entity"].ToObject<TEntityDTO>();

                string err = "";
                //调用业务逻辑处理删除请求
                bool deleteResult = _dataAS.Delete(entity, this.CurrentOperId, this.CurrentOperName, this.CurrentBranchNo, this.CurrentBranchName, ref err);
                if (!deleteResult)
                {
                    result.success = false;
                    result.message = err;
                    return result;
                }

                // A successful delete returns the response as constructed, with no data attached.
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 创建查询条件的对象表达式
        /// 
        /// 用于以提交条件的方式获取数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="asc">升序</param>
        /// <returns></returns>
        protected virtual Expression<Func<TEntityDTO, object>> CreateOrderByExpression(JObject data, out bool? asc)
        {
            // asc must be assigned because it is an out parameter; null passes no sort direction
            // on to the service.
            asc = null;
            return null;
        }

        /// <summary>
        /// 创建查询单个实体对象的表达式
        /// 
        /// 用于通过主键之外的字段查询单个实体对象
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual List<Expression<Func<TEntity, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Returning null means QueryEntity hands the service no filter list; override this to
            // build filters from the posted fields.
            return null;
        }
    }
}
