/*
 * Provides generic grid and edit endpoints for information screens built on one entity type, using
 * a list DTO for grid rows and a full DTO for editing. LoadData turns the posted paging, sort and
 * filter values into LINQ expressions through overridable hooks, then passes them to the info app
 * service; QueryEntity does the same for a single entity. Insert, Modify and Delete deserialize
 * the posted "entity" object and pass it, with the current operator and branch, to the service.
 * The service signals failure by returning null or false and filling an error message passed by
 * reference. Every action turns exceptions into a success=false response.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 信息类Controller基类
    /// </summary>
    /// <typeparam name="TEntityListDTO"></typeparam>
    /// <typeparam name="TEntityDTO"></typeparam>
    /// <typeparam name="TEntity"></typeparam>
    public abstract class BaseInfoController<TEntityListDTO, TEntityDTO, TEntity> : BaseGridController
        where TEntityListDTO : BaseEntityDTO
        where TEntityDTO : BaseEntityDTO, new()
        where TEntity : BaseEntity
    {
        /// <summary>
        /// Holds the same service that is also given to the base controller, typed here so the CRUD
        /// calls need no cast.
        /// </summary>
        protected BaseInfoAppService<TEntityListDTO, TEntityDTO, TEntity> _dataAS;

        public BaseInfoController(BaseInfoAppService<TEntityListDTO, TEntityDTO, TEntity> dataAS) : base(dataAS)
        {
            this._dataAS = dataAS;
        }

        #region function(网格表格)
        /// <summary>
        /// 加载数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public virtual GridResponseDTO<TEntityListDTO> LoadData([FromBody]JObject data)
        {
            GridResponseDTO<TEntityListDTO> response = new GridResponseDTO<TEntityListDTO>();
            try
            {
                // rows and page must be present even when loadAll is set, which then discards
                // them.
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
                // Nullable reads accept a JSON null for rows or page, and that null is passed on
                // to the service just as with loadAll.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                // loadAll=true clears both values, e.g. {rows:20, page:3, loadAll:true} reaches
                // the service with no page and no size.
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }

                bool? asc;
                // With the default CreateOrderByExpression both the lambda and asc are null, so
                // the service receives no ordering.
                Expression<Func<TEntityListDTO, object>> orderByLambda = CreateOrderByExpression(data, out asc);
                // Each derived controller must supply these filter expressions; they are combined
                // with AND.
                List<Expression<Func<TEntityListDTO, bool>>> andWhereExpressionList = CreateQueryDTOWhereExpression(data);
                int count = 0;
                // The total comes back through the out parameter and becomes the grid total, while
                // only the returned list fills rows.
                List<TEntityListDTO> list = _dataAS.LoadData(andWhereExpressionList, page, rows, orderByLambda, asc, out count);
                response.total = count;
                // Nothing is added for a null or empty list, so rows keeps its initial contents.
                if (list != null && list.Any())
                {
                    response.rows.AddRange(list);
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

        /// <summary>
        /// 创建排序表达式，默认并无怎样的排序，根据子类重写排序表达式
        /// </summary>
        /// <returns></returns>
        protected virtual Expression<Func<TEntityListDTO, object>> CreateOrderByExpression(JObject data, out bool? asc)
        {
            // asc must be assigned because it is an out parameter; null here means no direction.
            asc = null;
            return null;
        }

        /// <summary>
        /// 创建查询条件表达式存放集合
        /// 注意：创建后端and查询条件,默认只有一个关键字查询
        /// </summary>
        /// <returns></returns>
        protected abstract List<Expression<Func<TEntityListDTO, bool>>> CreateQueryDTOWhereExpression(JObject data);
       
        
        #endregion function(网格表格)

        #region function(编辑数据)
        /// <summary>
        /// 查询单个实体
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryOneResponseDTO<TEntityDTO> QueryEntity([FromBody]JObject data)
        {
            QueryOneResponseDTO<TEntityDTO> response = new QueryOneResponseDTO<TEntityDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // The default hook returns an empty list, so without an override the service
                // receives no conditions.
                List<Expression<Func<TEntity, bool>>> andWhereExpressionList = CreateQueryEntityWhereExpression(data);

                // A null result is sent back as data while success stays true.
                TEntityDTO entity = _dataAS.QueryEntity(andWhereExpressionList);
                response.data = entity;

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 创建查询条件表达式存放集合
        /// </summary>
        /// <returns></returns>
        protected virtual List<Expression<Func<TEntity, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Returning an empty, non-null list keeps QueryEntity working for controllers that
            // don't override this hook.
            List<Expression<Func<TEntity, bool>>> andWhereExpressionList = new List<Expression<Func<TEntity, bool>>>();
            return andWhereExpressionList;
        }

        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual InsertResponseDTO<TEntityDTO> Insert([FromBody]JObject data)
        {
            InsertResponseDTO<TEntityDTO> response = new InsertResponseDTO<TEntityDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["entity"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "entity");
                    return response;
                }

                // Fields missing from the posted JSON keep the values a new TEntityDTO starts
                // with.
                TEntityDTO dto = data["entity"].ToObject<TEntityDTO>();

                // errorMsg is passed by ref so the service can fill it; a null return, not an
                // exception, is the failure signal.
                string errorMsg = "";
                TEntityDTO entity = _dataAS.Insert(dto, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref errorMsg);
                if (entity == null)
                {
                    response.success = false;
                    response.message = errorMsg;
                    return response;
                }
                // The entity returned by the service is sent back rather than the posted DTO, so
                // the client sees any values the service set.
                response.Data = entity;
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual ModifyResponseDTO<TEntityDTO> Modify([FromBody]JObject data)
        {
            ModifyResponseDTO<TEntityDTO> response = new ModifyResponseDTO<TEntityDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["entity"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "entity");
                    return response;
                }
                TEntityDTO dto = data["entity"].ToObject<TEntityDTO>();
                string errorMsg = "";
                // Same contract as Insert: a null return means failure, and errorMsg holds the
                // reason.
                TEntityDTO entity = _dataAS.Modify(dto, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref errorMsg);
                if (entity == null)
                {
                    response.success = false;
                    response.message = errorMsg;
                    return response;
                }
                response.Data = entity;
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual BaseResponseDTO Delete([FromBody]JObject data)
        {
            BaseResponseDTO response = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["entity"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "entity");
                    return response;
                }
                // Delete reads the entity as the list DTO, so the client can post a grid row as it
                // is rather than a full edit DTO.
                TEntityListDTO entityList = data["entity"].ToObject<TEntityListDTO>();
                string errorMsg = "";
                // Failure is reported by a false return together with errorMsg.
                bool isOk = _dataAS.Delete(entityList, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref errorMsg);
                if (!isOk)
                {
                    response.success = false;
                    response.message = errorMsg;
                    return response;
                }
                // On success the response carries only success=true and an empty message.
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        #endregion function(编辑数据)


    }
}
