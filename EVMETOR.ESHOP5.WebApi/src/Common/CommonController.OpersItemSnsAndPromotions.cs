/*
 * Serves POST lookups for service projects, visit subjects, operators, item serial numbers, item
 * sub-codes, promotion types and promotion ranges, passing each request on to ComAS and wrapping
 * what comes back. Most entities get two endpoints: a by-code lookup that answers with at most one
 * record plus a match count, and a grid listing that returns one page of records or, with loadAll,
 * every record, together with a total for the pager. Each action checks the JSON body for required
 * keys, converts fields with Newtonsoft's ToObject, calls ComAS once and fills a response object.
 * Any exception thrown inside an action comes back as success false with the exception text. Only
 * the service project endpoints pass the controller's CurrentBranchNo to ComAS, and the mobile
 * operator list accepts an empty body.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    public partial class CommonController : BaseController
    {

        #region 服务项目

        /// <summary>
        /// 获取服务项目（根据ID）
        /// </summary>
        /// <param name="data">
        /// data.id
        /// </param>
        /// <returns>服务项目数据</returns>
        [HttpPost]
        public QueryOneResponseDTO<BaseCodeDTO> QueryServiceProjectById([FromBody] JObject data)
        {
            // The response is created before the try so that every exit, including the catch,
            // returns this same object instead of letting an exception escape the action.
            QueryOneResponseDTO<BaseCodeDTO> result = new QueryOneResponseDTO<BaseCodeDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    // A missing body ends the call with success false and Message.ArgNull
                    // formatted with the missing key's name. ComAS is never reached.
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // The indexer returns null when the key is absent. The check has to come before
                // the conversion below, which would otherwise be called on null.
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }

                //2、查询
                string id = data["id"].ToObject<string>();//服务项目编码
                // Ids that are empty or only whitespace, such as "   ", are rejected before any
                // lookup. The id itself is passed to ComAS untrimmed.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入服务项目编码！", id);
                    return result;
                }
                // The current store number goes to ComAS along with the code. Of the lookups here,
                // only the service project ones send a store.
                string currBranchNo = CurrentBranchNo;//当前门店
                List<BaseCodeDTO> objs = ComAS.QueryServiceProjectById(id, currBranchNo);
                // There are three outcomes. One match fills data. Several matches leave data null
                // and report only how many. No match, or a null list, sets count 0 with a
                // not-found message.
                if (objs != null && objs.Count > 0)
                {
                    if (objs.Count > 1)
                    {
                        // For example, if the code matches 2 records, data stays null and count is
                        // 2. Callers must check count before reading data, because a null data can
                        // mean ambiguous as well as missing.
                        result.data = null;
                        result.count = objs.Count;
                    }
                    else
                    {
                        result.data = objs[0];
                        result.count = objs.Count;
                    }
                }
                else
                {
                    // The not-found branch sets a message but leaves success as it is. Unlike the
                    // validation failures above, it is not marked as failed here.
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("服务项目【{0}】不存在！", id);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Failed conversions of body values and exceptions from ComAS both end here. They
                // are reported as success false with the exception message rather than as an HTTP
                // error.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 获取服务项目（Grid控件专用）
        /// </summary>
        /// <param name="data">
        /// data.query: 查询条件
        /// data.loadAll: 是否加载全部（选填）
        /// data.rows: 每页显示数据行数
        /// data.page: 当前页码
        /// </param>
        /// <returns>服务项目列表</returns>
        [HttpPost]
        public GridResponseDTO<BaseCodeDTO> QueryServiceProjects([FromBody] JObject data)
        {
            // Grid endpoint. The response carries rows for the current page and total for the
            // pager.
            GridResponseDTO<BaseCodeDTO> result = new GridResponseDTO<BaseCodeDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // rows and page are required even when loadAll is true, because these checks run
                // before loadAll is read. A caller who wants everything must still send both keys.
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

                //2、查询
                int? rows = data["rows"].ToObject<int?>();
                // Both values are nullable, so a JSON null for either one is kept as null and
                // passed on to ComAS unchanged.
                int? page = data["page"].ToObject<int?>();
                // loadAll is optional and defaults to false. If the key is present but cannot be
                // converted to bool, the exception goes to the catch below.
                bool loadAll = (data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false);
                if (loadAll)
                {
                    // Nulling both paging values is how a full load is requested from ComAS. For
                    // example, rows 20 and page 3 with loadAll true are both discarded and sent as
                    // null.
                    rows = null;
                    page = null;
                }
                // A missing query becomes the empty string, never null, before it is passed on.
                string query = (data["query"] == null ? "" : data["query"].ToObject<string>());//名称
                string currBranchNo = CurrentBranchNo;//当前门店
                int total = 0;
                List<BaseCodeDTO> objs = new List<BaseCodeDTO>();
                // total is filled through the out parameter. In paged mode it can be larger than
                // the page itself: rows 10, page 2 may return 10 records with total 57, which the
                // grid uses to draw its pager.
                objs = ComAS.QueryServiceProjects(query, currBranchNo, page, rows, out total);
                if (loadAll)
                {
                    // In full-load mode the reported total is replaced by the number of records
                    // actually returned, so total and the row count agree.
                    total = objs.Count;
                }
                // Records are appended only when there are any. An empty or null list leaves rows
                // untouched, and the grid gets total alone.
                if (objs != null && objs.Count > 0)
                {
                    result.rows.AddRange(objs);
                }
                // total is assigned after the loadAll adjustment, so the grid always receives the
                // final value.
                result.total = total;
                return result;
            }
            catch (Exception ex)
            {
                // Errors in a grid call leave rows empty, with success false and the exception
                // message.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        #endregion

        #region 回访主题

        /// <summary>
        /// 获取回访主题（根据ID）
        /// </summary>
        /// <param name="data">
        /// data.id
        /// </param>
        /// <returns>回访主题数据</returns>
        [HttpPost]
        public QueryOneResponseDTO<VisitSubjectDTO> QueryVisitSubjectById([FromBody] JObject data)
        {
            // Same validation and single-match rules as the service project lookup.
            QueryOneResponseDTO<VisitSubjectDTO> result = new QueryOneResponseDTO<VisitSubjectDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // A missing id key is reported by name before any conversion is attempted.
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }

                //2、查询
                string id = data["id"].ToObject<string>();//回访主题编码
                // Blank codes are rejected here, so ComAS only receives codes that contain at
                // least one non-space character.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入主题编码！", id);
                    return result;
                }
                // This lookup takes the code alone. No store number is passed, unlike
                // QueryServiceProjectById.
                List<VisitSubjectDTO> objs = ComAS.QueryVisitSubjectById(id);
                if (objs != null && objs.Count > 0)
                {
                    // Several matches give data null with count set to the number of matches, for
                    // example 3. The caller has to treat that as an ambiguous code.
                    if (objs.Count > 1)
                    {
                        result.data = null;
                        result.count = objs.Count;
                    }
                    else
                    {
                        result.data = objs[0];
                        result.count = objs.Count;
                    }
                }
                else
                {
                    // With no match, count is 0 and the message names the code that was looked up,
                    // for example 回访主题【V01】不存在！ for the code V01.
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("回访主题【{0}】不存在！", id);
                }

                return result;
            }
            catch (Exception ex)
            {
                // The exception text is returned to the caller as it is.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 获取回访主题（Grid控件专用）
        /// </summary>
        /// <param name="data">
        /// data.query: 查询条件
        /// data.loadAll: 是否加载全部（选填）
        /// data.rows: 每页显示数据行数
        /// data.page: 当前页码
        /// </param>
        /// <returns>回访主题列表</returns>
        [HttpPost]
        public GridResponseDTO<VisitSubjectDTO> QueryVisitSubjects([FromBody] JObject data)
        {
            // Grid listing of visit subjects. It follows the same paging and loadAll rules as the
            // service project grid, but sends no store number.
            GridResponseDTO<VisitSubjectDTO> result = new GridResponseDTO<VisitSubjectDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // rows is required even for loadAll requests, because validation comes first.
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

                //2、查询
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // When loadAll is true, the paging values read above are thrown away on the
                // following lines.
                bool loadAll = (data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false);
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                // The query filter defaults to the empty string when it is absent.
                string query = (data["query"] == null ? "" : data["query"].ToObject<string>());//名称
                int total = 0;
                // ComAS receives only the filter and the paging values. total comes back through
                // the out parameter.
                List<VisitSubjectDTO> objs = ComAS.QueryVisitSubjects(query, page, rows, out total);
                if (loadAll)
                {
                    // In full-load mode the total is recounted from the returned list, so it
                    // matches what the grid displays.
                    total = objs.Count;
                }
                // A null or empty result adds nothing to rows.
                if (objs != null && objs.Count > 0)
                {
                    result.rows.AddRange(objs);
                }
                // With loadAll, total equals the number of rows sent; in paged mode it is the
                // count reported by ComAS.
                result.total = total;
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        #endregion

        #region 营业员

        /// <summary>
        /// 获取营业员（根据ID）
        /// </summary>
        /// <param name="data">
        /// data.id
        /// data.operType: 员工角色（选填）
        /// </param>
        /// <returns>营业员数据</returns>
        [HttpPost]
        public QueryOneResponseDTO<OperDTO> QueryOperById([FromBody] JObject data)
        {
            // Operator lookup by code, with an optional role filter. It follows the same
            // single-match rules as the other by-id endpoints.
            QueryOneResponseDTO<OperDTO> result = new QueryOneResponseDTO<OperDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // The id key must be present. operType may be left out.
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }

                //2、查询
                string id = data["id"].ToObject<string>();//操作员编码
                // A blank code is refused before the role filter is read or ComAS is called.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入人员编码！", id);
                    return result;
                }
                // operType is optional. When it is absent, the empty string is sent to ComAS
                // rather than null.
                string operType = (data["operType"] != null ? data["operType"].ToObject<string>() : "");
                // The lookup receives the code and the role filter. A code that exists under a
                // different role is passed to ComAS with that filter, so what it returns decides
                // the outcome.
                List<OperDTO> objs = ComAS.QueryOperById(id, operType);
                if (objs != null && objs.Count > 0)
                {
                    // Several operators matching one code give data null and the number of matches
                    // in count.
                    if (objs.Count > 1)
                    {
                        result.data = null;
                        result.count = objs.Count;
                    }
                    else
                    {
                        result.data = objs[0];
                        result.count = objs.Count;
                    }
                }
                else
                {
                    result.data = null;
                    result.count = 0;
                    // One message covers several causes: missing, disabled, or not allowed to be
                    // operated by the caller. The empty list does not let the controller tell
                    // which one applies.
                    result.message = string.Format("操作员【{0}】不存在或已被停用或无权操作该操作员！", id);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Conversion errors, such as an operType that cannot be read as a string, are
                // reported here with success false.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 获取操作员（Grid控件专用）
        /// </summary>
        /// <param name="data">
        /// data.query: 查询条件
        /// data.status: 状态
        /// data.operType: 员工角色
        /// data.loadAll: 是否加载全部（选填）
        /// data.rows: 每页显示数据行数
        /// data.page: 当前页码
        /// </param>
        /// <returns>操作员列表</returns>
        [HttpPost]
        public GridResponseDTO<OperDTO> QueryOpers([FromBody] JObject data)
        {
            // Operator grid. It reads the shared paging fields plus a role filter.
            GridResponseDTO<OperDTO> result = new GridResponseDTO<OperDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // Both paging keys are checked before any filter is read.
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

                //2、查询
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll defaults to false when it is absent.
                bool loadAll = (data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false);
                if (loadAll)
                {
                    // A full load sends null page and rows to ComAS.
                    rows = null;
                    page = null;
                }
                // Absent query text becomes the empty string.
                string query = (data["query"] == null ? "" : data["query"].ToObject<string>());//名称
                // The role filter defaults to the empty string when the key is missing.
                string operType = (data["operType"] == null ? "" : data["operType"].ToObject<string>());//员工角色
                string status = (data["status"] == null ? "" : data["status"].ToObject<string>());//状态
                string currBranchNo = CurrentBranchNo;//当前门店
                int total = 0;
                List<OperDTO> objs = new List<OperDTO>();
                // ComAS receives the text filter, the role filter and the paging values, and
                // returns total through the out parameter.
                objs = ComAS.QueryOpers(query, operType, page, rows, out total);
                if (loadAll)
                {
                    // In full-load mode the total is the length of the returned list.
                    total = objs.Count;
                }
                if (objs != null && objs.Count > 0)
                {
                    // Rows are copied only when the list has entries.
                    result.rows.AddRange(objs);
                }
                // The pager's total is set last, after any loadAll recount.
                result.total = total;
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
        /// 获取操作员列表（手机端专用）
        /// </summary>
        /// <param name="data">
        /// data.query: 查询条件
        /// data.status: 状态
        /// data.operType: 员工角色
        /// </param>
        /// <returns>操作员列表</returns>
        [HttpPost]
        public QueryListResponseDTO<OperDTO> MQueryOpers([FromBody] JObject data)
        {
            // Mobile operator list. It returns every match without paging, in the list-shaped
            // QueryListResponseDTO.
            QueryListResponseDTO<OperDTO> result = new QueryListResponseDTO<OperDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    // Unlike the other endpoints, a missing body is not an error. It is replaced
                    // with an empty object, so every filter below falls back to the empty string
                    // and the call lists operators without filters.
                    data = new JObject();
                }

                //2、查询
                string query = (data["query"] == null ? "" : data["query"].ToObject<string>());//名称
                // The role filter is read the same way as in QueryOpers.
                string operType = (data["operType"] == null ? "" : data["operType"].ToObject<string>());//员工角色
                string status = (data["status"] == null ? "" : data["status"].ToObject<string>());//状态
                string currBranchNo = CurrentBranchNo;//当前门店
                int total = 0;
                List<OperDTO> objs = new List<OperDTO>();
                // Passing null for both page and rows always asks ComAS for the full list. This
                // endpoint takes no paging fields.
                objs = ComAS.QueryOpers(query, operType, null, null, out total);
                total = objs.Count;
                if (objs != null && objs.Count > 0)
                {
                    // Records go into data. The response carries no total or page information, so
                    // the client gets the whole list in one reply.
                    result.data.AddRange(objs);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Errors are returned with success false and the exception message, as in the
                // other actions.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        #endregion

        #region 序列号

        /// <summary>
        /// 获取序列号（根据ID）
        /// </summary>
        /// <param name="data">
        /// data.id
        /// </param>
        /// <returns>序列号数据</returns>
        [HttpPost]
        public QueryOneResponseDTO<ItemSnDTO> QueryItemSnById([FromBody] JObject data)
        {
            // Serial number lookup. It follows the same single, ambiguous and not-found rules as
            // the other by-id endpoints.
            QueryOneResponseDTO<ItemSnDTO> result = new QueryOneResponseDTO<ItemSnDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // A missing id key is reported with Message.ArgNull.
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }

                //2、查询
                string id = data["id"].ToObject<string>();//序列号
                // A serial number that is empty or only spaces is refused before the lookup.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入序列号！", id);
                    return result;
                }
                // The lookup is by serial number alone, with no store or other filter.
                List<ItemSnDTO> objs = ComAS.QueryItemSnById(id);
                if (objs != null && objs.Count > 0)
                {
                    // If one serial number matches several records, no record is returned and
                    // count holds the number of matches, for example 2.
                    if (objs.Count > 1)
                    {
                        result.data = null;
                        result.count = objs.Count;
                    }
                    else
                    {
                        result.data = objs[0];
                        result.count = objs.Count;
                    }
                }
                else
                {
                    // When no record matches, count is 0 and the message quotes the serial number
                    // as it was sent.
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("序列号【{0}】不存在！", id);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any exception becomes success false with its message.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 获取序列号（Grid控件专用）
        /// </summary>
        /// <param name="data">
        /// data.query: 查询条件
        /// data.loadAll: 是否加载全部（选填）
        /// data.rows: 每页显示数据行数
        /// data.page: 当前页码
        /// </param>
        /// <returns>序列号列表</returns>
        [HttpPost]
        public GridResponseDTO<ItemSnDTO> QueryItemSns([FromBody] JObject data)
        {
            // Serial number grid. It follows the same paging and loadAll rules as the other grid
            // endpoints.
            GridResponseDTO<ItemSnDTO> result = new GridResponseDTO<ItemSnDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // rows must be present even when loadAll will discard it.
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

                //2、查询
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll is optional. A non-boolean value goes to the catch below.
                bool loadAll = (data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false);
                if (loadAll)
                {
                    // Clearing both paging values requests every matching serial number.
                    rows = null;
                    page = null;
                }
                // A missing query becomes the empty string.
                string query = (data["query"] == null ? "" : data["query"].ToObject<string>());//名称
                int total = 0;
                List<ItemSnDTO> objs = new List<ItemSnDTO>();
                // ComAS fills total through the out parameter. In full-load mode that total is
                // replaced just below.
                objs = ComAS.QueryItemSns(query, page, rows, out total);
                if (loadAll)
                {
                    // In full-load mode, total becomes the length of the returned list.
                    total = objs.Count;
                }
                if (objs != null && objs.Count > 0)
                {
                    // Matching records are appended to the grid rows.
                    result.rows.AddRange(objs);
                }
                // The grid uses total to compute its page count.
                result.total = total;
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        #endregion

        #region 商品子码

        /// <summary>
        /// 获取商品子码（根据ID）
        /// </summary>
        /// <param name="data">
        /// data.id
        /// </param>
        /// <returns>商品子码数据</returns>
        [HttpPost]
        public QueryOneResponseDTO<ItemBarcodeZMDTO> QueryItemBarcodeById([FromBody] JObject data)
        {
            // Item sub-code lookup by code. One match fills data; several give only a count.
            QueryOneResponseDTO<ItemBarcodeZMDTO> result = new QueryOneResponseDTO<ItemBarcodeZMDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // The id key must be present. Its value is checked for blanks after conversion.
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }

                //2、查询
                string id = data["id"].ToObject<string>();//子码
                // A blank sub-code is refused before the lookup.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入子码！", id);
                    return result;
                }
                // The lookup is by sub-code alone.
                List<ItemBarcodeZMDTO> objs = ComAS.QueryItemBarcodeById(id);
                if (objs != null && objs.Count > 0)
                {
                    // For example, 2 records sharing one sub-code give data null and count 2.
                    if (objs.Count > 1)
                    {
                        result.data = null;
                        result.count = objs.Count;
                    }
                    else
                    {
                        result.data = objs[0];
                        result.count = objs.Count;
                    }
                }
                else
                {
                    // When nothing matches, count is 0 and the message names the sub-code.
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("子码【{0}】不存在！", id);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions are returned with success false and their message.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 获取商品子码（Grid控件专用）
        /// </summary>
        /// <param name="data">
        /// data.query: 查询条件
        /// data.loadAll: 是否加载全部（选填）
        /// data.rows: 每页显示数据行数
        /// data.page: 当前页码
        /// </param>
        /// <returns>商品子码列表</returns>
        [HttpPost]
        public GridResponseDTO<ItemBarcodeZMDTO> QueryItemBarcodes([FromBody] JObject data)
        {
            // Item sub-code grid. It has the same required paging keys and loadAll behaviour as
            // the other grids.
            GridResponseDTO<ItemBarcodeZMDTO> result = new GridResponseDTO<ItemBarcodeZMDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // rows is checked before page, so a body missing both reports rows.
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

                //2、查询
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll defaults to false.
                bool loadAll = (data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false);
                if (loadAll)
                {
                    // A full load sends null paging values to ComAS.
                    rows = null;
                    page = null;
                }
                // Missing query text becomes the empty string.
                string query = (data["query"] == null ? "" : data["query"].ToObject<string>());//名称
                int total = 0;
                List<ItemBarcodeZMDTO> objs = new List<ItemBarcodeZMDTO>();
                // total comes back from ComAS through the out parameter.
                objs = ComAS.QueryItemBarcodes(query, page, rows, out total);
                if (loadAll)
                {
                    // In full-load mode the total is recounted from the returned list.
                    total = objs.Count;
                }
                if (objs != null && objs.Count > 0)
                {
                    // Records are added only when the list is non-empty.
                    result.rows.AddRange(objs);
                }
                // total is assigned after any recount.
                result.total = total;
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        #endregion

        #region 促销类型

        /// <summary>
        /// 获取促销类型（根据ID）
        /// </summary>
        /// <param name="data">
        /// data.id
        /// </param>
        /// <returns>促销类型数据</returns>
        [HttpPost]
        public QueryOneResponseDTO<PromotionTypeDTO> QueryPromotionTypeById([FromBody] JObject data)
        {
            // Promotion type lookup by code. It follows the same single-match rules as the other
            // by-id endpoints.
            QueryOneResponseDTO<PromotionTypeDTO> result = new QueryOneResponseDTO<PromotionTypeDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // A missing id key is reported before any conversion.
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }

                //2、查询
                string id = data["id"].ToObject<string>();//促销类型编码
                // A blank promotion code is refused here.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入促销编码！", id);
                    return result;
                }
                // The lookup takes the code alone.
                List<PromotionTypeDTO> objs = ComAS.QueryPromotionTypeById(id);
                if (objs != null && objs.Count > 0)
                {
                    // Several matches for one code give data null and count equal to the number of
                    // matches.
                    if (objs.Count > 1)
                    {
                        result.data = null;
                        result.count = objs.Count;
                    }
                    else
                    {
                        result.data = objs[0];
                        result.count = objs.Count;
                    }
                }
                else
                {
                    // When nothing matches, count is 0 and the message quotes the code.
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("促销【{0}】不存在！", id);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Errors become success false with the exception message.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 获取促销类型（Grid控件专用）
        /// </summary>
        /// <param name="data">
        /// data.query: 查询条件
        /// data.loadAll: 是否加载全部（选填）
        /// data.rows: 每页显示数据行数
        /// data.page: 当前页码
        /// </param>
        /// <returns>促销类型列表</returns>
        [HttpPost]
        public GridResponseDTO<PromotionTypeDTO> QueryPromotionTypes([FromBody] JObject data)
        {
            // Promotion type grid. It follows the same paging and loadAll rules as the other
            // grids.
            GridResponseDTO<PromotionTypeDTO> result = new GridResponseDTO<PromotionTypeDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // The paging keys are required even for full loads.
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

                //2、查询
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll is optional and defaults to false.
                bool loadAll = (data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false);
                if (loadAll)
                {
                    // Nulling page and rows asks for every promotion type.
                    rows = null;
                    page = null;
                }
                // Absent query text becomes the empty string.
                string query = (data["query"] == null ? "" : data["query"].ToObject<string>());//名称
                int total = 0;
                // ComAS returns one page, or everything under loadAll, and reports total through
                // the out parameter.
                List<PromotionTypeDTO> objs = ComAS.QueryPromotionTypes(query, page, rows, out total);
                if (loadAll)
                {
                    // In full-load mode, total is the returned count.
                    total = objs.Count;
                }
                if (objs != null && objs.Count > 0)
                {
                    // Only non-empty results are copied into rows.
                    result.rows.AddRange(objs);
                }
                // The final total is set for the pager.
                result.total = total;
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        #endregion

        #region 促销范围

        /// <summary>
        /// 获取促销范围（根据ID）
        /// </summary>
        /// <param name="data">
        /// data.id
        /// </param>
        /// <returns>促销范围数据</returns>
        [HttpPost]
        public QueryOneResponseDTO<PromotionTypeDTO> QueryPromotionRangeById([FromBody] JObject data)
        {
            // Promotion range lookup by code. It answers with the same PromotionTypeDTO shape as
            // the promotion type lookup.
            QueryOneResponseDTO<PromotionTypeDTO> result = new QueryOneResponseDTO<PromotionTypeDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // The id key must be present.
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }

                //2、查询
                string id = data["id"].ToObject<string>();//促销范围编码
                // A blank range code is refused before the lookup.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入促销范围编码！", id);
                    return result;
                }
                // The range lookup returns PromotionTypeDTO records, the same type as the
                // promotion type lookup.
                List<PromotionTypeDTO> objs = ComAS.QueryPromotionRangeById(id);
                if (objs != null && objs.Count > 0)
                {
                    // Several matches give data null and the number of matches in count.
                    if (objs.Count > 1)
                    {
                        result.data = null;
                        result.count = objs.Count;
                    }
                    else
                    {
                        result.data = objs[0];
                        result.count = objs.Count;
                    }
                }
                else
                {
                    // When nothing matches, count is 0 and the message names the range code.
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("促销范围【{0}】不存在！", id);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions are reported with success false and their message.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 获取促销范围（Grid控件专用）
        /// </summary>
        /// <param name="data">
        /// data.query: 查询条件
        /// data.loadAll: 是否加载全部（选填）
        /// data.rows: 每页显示数据行数
        /// data.page: 当前页码
        /// </param>
        /// <returns>促销范围列表</returns>
        [HttpPost]
        public GridResponseDTO<PromotionTypeDTO> QueryPromotionRanges([FromBody] JObject data)
        {
            // Promotion range grid. Its records use the PromotionTypeDTO shape, and it follows the
            // same paging rules as the other grids.
            GridResponseDTO<PromotionTypeDTO> result = new GridResponseDTO<PromotionTypeDTO>();
            try
            {
                //1、验证请求数据
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // rows is required even when loadAll is set.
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

                //2、查询
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll defaults to false when it is absent.
                bool loadAll = (data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false);
                if (loadAll)
                {
                    // A full load sends null paging values to ComAS.
                    rows = null;
                    page = null;
                }
                // Missing query text becomes the empty string.
                string query = (data["query"] == null ? "" : data["query"].ToObject<string>());//名称
                int total = 0;
                // total is returned through the out parameter along with the page of ranges.
                List<PromotionTypeDTO> objs = ComAS.QueryPromotionRanges(query, page, rows, out total);
                if (loadAll)
                {
                    // In full-load mode the total is replaced by the returned count.
                    total = objs.Count;
                }
                if (objs != null && objs.Count > 0)
                {
                    // Ranges are appended only when there are any.
                    result.rows.AddRange(objs);
                }
                // total is set last so the pager reflects any loadAll recount.
                result.total = total;
                return result;
            }
            catch (Exception ex)
            {
                // Errors return success false with the exception message and an empty grid.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        #endregion
    }
}
