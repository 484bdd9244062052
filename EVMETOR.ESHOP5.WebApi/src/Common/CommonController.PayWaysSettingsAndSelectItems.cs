/*
 * Serves HTTP actions that look up payment ways, branch and customer cost codes, trans types,
 * member levels, drop-down items and system settings, by forwarding requests to ComAS or to the
 * admin domain services. Most POST actions take one JObject body, check it for the keys they
 * require, convert the JSON values to typed arguments and make a single ComAS call. Single-record
 * lookups turn the number of matches into the response's count and return data only for exactly
 * one match. Grid lookups copy the returned list and a separately reported total into a
 * GridResponseDTO. Inside the try blocks, an exception becomes a response with success false and
 * the exception text as message. The settings and role actions have no such guard and wrap small
 * anonymous objects in a JObject.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    /// <summary>
    /// 公共接口
    /// </summary>
    public partial class CommonController : BaseController
    {
        #region 付款方式
        /// <summary>
        /// 根据付款方式编码，获取付款方式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<PayWayDTO> QueryPayWayById([FromBody]JObject data)
        {
            // The response starts with the DTO's own defaults, and only the validation and
            // exception branches set success to false, so a lookup that finds nothing leaves
            // success as the DTO initialised it.
            var rsp = new QueryOneResponseDTO<PayWayDTO>();
            try
            {
                if (data == null)
                {
                    rsp.success = false;
                    rsp.message = string.Format(Message.ArgNull, "data");
                    return rsp;
                }
                // Only the presence of the "id" key is checked here; its value is then converted
                // to a string and must be non-blank after trimming, so an id of "   " gets the
                // prompt to enter a payment way code.
                if (data["id"] == null)
                {
                    rsp.success = false;
                    rsp.message = string.Format(Message.ArgNull, "id");
                    return rsp;
                }
                var id = data["id"].ToObject<string>();
                // Trim is applied only for this check; the untrimmed id is what ComAS receives.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    rsp.success = false;
                    rsp.message = string.Format("请输入付款方式编码！");
                    return rsp;
                }
                var queryMsg = "";
                PayWayDTO queryData;
                // ComAS returns the number of matching payment ways and fills queryData and
                // queryMsg; the branches below read that count, returning the service message
                // without data for 0 or for several matches, and the record otherwise.
                var queryCount = ComAS.QueryPayWayById(id, out queryData,ref queryMsg);
                if (queryCount == 0)
                {
                    rsp.count = queryCount;
                    rsp.message = queryMsg;
                    return rsp;
                }
                // With several matches data stays unset and count carries the number, e.g. 3, so
                // the caller can tell an ambiguous code from one that does not exist.
                if (queryCount > 1)
                {
                    rsp.count = queryCount;
                    rsp.message = queryMsg;
                    return rsp;
                }
                rsp.data = queryData;
                // For the single-match case count is set to the literal 1 rather than copied from
                // queryCount.
                rsp.count = 1;
                return rsp;

            }
            catch (Exception ex)
            {

                // Any exception in the block, such as one raised while converting a JSON value,
                // becomes success false with the exception's message instead of an HTTP error.
                rsp.success = false;
                rsp.message = ex.Message;
                return rsp;
            }
        }
        /// <summary>
        /// 获取付款方式信息（模糊查询）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<PayWayDTO> QueryPayWay([FromBody]JObject data)
        {
            // Paged fuzzy search: "rows" and "page" must be present and are converted to nullable
            // ints, then forwarded to ComAS with no range check here.
            GridResponseDTO<PayWayDTO> gridRes = new GridResponseDTO<PayWayDTO>();
            try
            {
                if (data == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "data");
                    return gridRes;
                }
                if (data["rows"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "rows");
                    return gridRes;
                }
                if (data["page"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "page");
                    return gridRes;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                // "query" is optional; when absent ComAS receives an empty string as the filter.
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total;
                // ComAS reports total through the out parameter, separately from the list, so
                // total can be larger than the rows on this page, e.g. 10 rows with total 57.
                var list = ComAS.QueryPayWay(query, page, rows, out total);
                // An empty or null list adds no rows, but total is still copied below, so the grid
                // shows whatever count ComAS reported.
                if (list != null && list.Count > 0)
                {
                    gridRes.rows.AddRange(list);
                }
                gridRes.total = total;
                return gridRes;
            }
            catch (Exception ex)
            {
                gridRes.success = false;
                gridRes.message = ex.Message;
                return gridRes;
            }
        }
        /// <summary>
        /// 根据付款方式编码，银行类型，获取付款方式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<PayWayDTO> QueryPayWayByIdWithType([FromBody]JObject data)
        {
            // Follows the same validation and count handling as QueryPayWayById, adding an
            // optional "payFlag" that goes to ComAS together with the id.
            var rsp = new QueryOneResponseDTO<PayWayDTO>();
            try
            {
                if (data == null)
                {
                    rsp.success = false;
                    rsp.message = string.Format(Message.ArgNull, "data");
                    return rsp;
                }
                if (data["id"] == null)
                {
                    rsp.success = false;
                    rsp.message = string.Format(Message.ArgNull, "id");
                    return rsp;
                }
                var id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    rsp.success = false;
                    rsp.message = string.Format("请输入付款方式编码！");
                    return rsp;
                }
                var queryMsg = "";
                // A missing "payFlag" is sent as an empty string, so omitting the key and sending
                // "" reach ComAS the same way.
                var payFlag = data["payFlag"] == null ? "" : data["payFlag"].ToObject<string>();
                PayWayDTO queryData;
                var queryCount = ComAS.QueryPayWayByIdWithType(id, payFlag, out queryData, ref queryMsg);
                if (queryCount == 0)
                {
                    rsp.count = queryCount;
                    rsp.message = queryMsg;
                    return rsp;
                }
                if (queryCount > 1)
                {
                    rsp.count = queryCount;
                    rsp.message = queryMsg;
                    return rsp;
                }
                rsp.data = queryData;
                rsp.count = 1;
                return rsp;

            }
            catch (Exception ex)
            {

                rsp.success = false;
                rsp.message = ex.Message;
                return rsp;
            }
        }
        /// <summary>
        /// Paged fuzzy search of payment ways with an optional payFlag; the required keys and total
        /// handling are those of QueryPayWay, and both query and payFlag default to empty strings.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<PayWayDTO> QueryPayWayWithType([FromBody]JObject data)
        {
            GridResponseDTO<PayWayDTO> gridRes = new GridResponseDTO<PayWayDTO>();
            try
            {
                if (data == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "data");
                    return gridRes;
                }
                if (data["rows"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "rows");
                    return gridRes;
                }
                if (data["page"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "page");
                    return gridRes;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var payFlag = data["payFlag"] == null ? "" : data["payFlag"].ToObject<string>();
                int total;
                var list = ComAS.QueryPayWayWithType(query, payFlag, page, rows, out total);
                if (list != null && list.Count > 0)
                {
                    gridRes.rows.AddRange(list);
                }
                gridRes.total = total;
                return gridRes;
            }
            catch (Exception ex)
            {
                gridRes.success = false;
                gridRes.message = ex.Message;
                return gridRes;
            }
        }
        /// <summary>
        /// 获取付款方式简洁信息（模糊查询）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public List<PayWayDTO> QueryPayWaySimple([FromBody]JObject data)
        {
            // Unlike the other actions this one returns a bare list with no success or message
            // fields, so the caller only ever sees a list.
            var queryDataList = new List<PayWayDTO>();
            try
            {
                //查询类型
                string type = "";
                //查询追加的字段
                List<PayWayDTO> additionalItems = null;
                //查询排除的编码
                List<string> ignoreIds = null;
                // Every key is optional: a null body or missing keys leave type empty and
                // additionalItems and ignoreIds null, and ComAS receives those values as they are.
                if (data != null)
                {
                    if (data["type"] != null)
                    {
                        type = data["type"].ToObject<string>();
                    }
                    if (data["additionalItems"] != null)
                    {
                        // The JSON array is deserialised into PayWayDTO objects, so its items must
                        // fit that type; a conversion failure lands in the catch below.
                        additionalItems = data["additionalItems"].ToObject<List<PayWayDTO>>();
                    }
                    if (data["ignoreIds"] != null)
                    {
                        ignoreIds = data["ignoreIds"].ToObject<List<string>>();
                    }
                }
                var list = ComAS.QueryPayWaySimple(type, additionalItems, ignoreIds);
                // The list from ComAS replaces the empty default and is returned unchanged.
                queryDataList = list;
                return queryDataList;
            }
            catch (Exception)
            {
                // The exception is dropped and the empty list created at the start is returned,
                // which the caller cannot tell apart from a query with no matches.
                return queryDataList;
            }
        }
        #endregion

        #region 分柜费用
        /// <summary>
        /// 获取分柜费用
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchCostDTO> QueryBranchCostWayById([FromBody]JObject data)
        {
            // Uses the same single-lookup flow as payment ways, applied to branch cost codes; a
            // blank code gets the prompt to enter a cost code.
            var rsp = new QueryOneResponseDTO<BranchCostDTO>();
            try
            {
                if (data == null)
                {
                    rsp.success = false;
                    rsp.message = string.Format(Message.ArgNull, "data");
                    return rsp;
                }
                if (data["id"] == null)
                {
                    rsp.success = false;
                    rsp.message = string.Format(Message.ArgNull, "id");
                    return rsp;
                }
                var id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    rsp.success = false;
                    rsp.message = string.Format("请输入费用代码！");
                    return rsp;
                }
                var queryMsg = "";
                BranchCostDTO queryData;
                // The count is read as in QueryPayWayById: 0 or more than one returns the ComAS
                // message without data, one match returns the record with count 1.
                var queryCount = ComAS.QueryBranchCostWayById(id, out queryData, ref queryMsg);
                if (queryCount == 0)
                {
                    rsp.count = queryCount;
                    rsp.message = queryMsg;
                    return rsp;
                }
                if (queryCount > 1)
                {
                    rsp.count = queryCount;
                    rsp.message = queryMsg;
                    return rsp;
                }
                rsp.data = queryData;
                rsp.count = 1;
                return rsp;

            }
            catch (Exception ex)
            {

                rsp.success = false;
                rsp.message = ex.Message;
                return rsp;
            }
        }
        /// <summary>
        /// Paged fuzzy search over branch costs; "rows" and "page" are required, "query" is
        /// optional, and the ComAS total is copied even when no rows come back.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<BranchCostDTO> QueryBranchCostWay([FromBody]JObject data)
        {
            GridResponseDTO<BranchCostDTO> gridRes = new GridResponseDTO<BranchCostDTO>();
            try
            {
                if (data == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "data");
                    return gridRes;
                }
                if (data["rows"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "rows");
                    return gridRes;
                }
                if (data["page"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "page");
                    return gridRes;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total;
                var list = ComAS.QueryBranchCostWay(query, page, rows, out total);
                if (list != null && list.Count > 0)
                {
                    gridRes.rows.AddRange(list);
                }
                gridRes.total = total;
                return gridRes;
            }
            catch (Exception ex)
            {
                gridRes.success = false;
                gridRes.message = ex.Message;
                return gridRes;
            }
        }
        #endregion
        #region 顾客费用
        /// <summary>
        /// 获取顾客费用
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<CustomerCostDTO> QueryCustomerCostWayById([FromBody]JObject data)
        {
            // Looks up a customer cost by code with the same validation and count handling as the
            // branch cost lookup.
            var rsp = new QueryOneResponseDTO<CustomerCostDTO>();
            try
            {
                if (data == null)
                {
                    rsp.success = false;
                    rsp.message = string.Format(Message.ArgNull, "data");
                    return rsp;
                }
                if (data["id"] == null)
                {
                    rsp.success = false;
                    rsp.message = string.Format(Message.ArgNull, "id");
                    return rsp;
                }
                var id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    rsp.success = false;
                    rsp.message = string.Format("请输入费用代码！");
                    return rsp;
                }
                var queryMsg = "";
                CustomerCostDTO queryData;
                // queryMsg is passed by reference, so the message returned for 0 or several
                // matches is the one ComAS wrote.
                var queryCount = ComAS.QueryCustomerCostWayById(id, out queryData, ref queryMsg);
                if (queryCount == 0)
                {
                    rsp.count = queryCount;
                    rsp.message = queryMsg;
                    return rsp;
                }
                if (queryCount > 1)
                {
                    rsp.count = queryCount;
                    rsp.message = queryMsg;
                    return rsp;
                }
                rsp.data = queryData;
                rsp.count = 1;
                return rsp;

            }
            catch (Exception ex)
            {

                rsp.success = false;
                rsp.message = ex.Message;
                return rsp;
            }
        }
        /// <summary>
        /// Paged fuzzy search over customer costs, with the same required keys, optional query and
        /// total handling as QueryBranchCostWay.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<CustomerCostDTO> QueryCustomerCostWay([FromBody]JObject data)
        {
            GridResponseDTO<CustomerCostDTO> gridRes = new GridResponseDTO<CustomerCostDTO>();
            try
            {
                if (data == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "data");
                    return gridRes;
                }
                if (data["rows"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "rows");
                    return gridRes;
                }
                if (data["page"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "page");
                    return gridRes;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total;
                var list = ComAS.QueryCustomerCostWay(query, page, rows, out total);
                if (list != null && list.Count > 0)
                {
                    gridRes.rows.AddRange(list);
                }
                gridRes.total = total;
                return gridRes;
            }
            catch (Exception ex)
            {
                gridRes.success = false;
                gridRes.message = ex.Message;
                return gridRes;
            }
        }

        #endregion

        #region 系统设置


        /// <summary>
        /// Copies each top-level property of the body into a new dictionary keyed by property name,
        /// keeping the values as JToken so nested objects and arrays stay intact; a null body
        /// throws when Properties is called. A JObject's property names are unique, so Add never
        /// meets a duplicate key.
        /// </summary>
        Dictionary<string, JToken> CreateQueryParams(JObject data)
        {
            var paraRows = new Dictionary<string, JToken>();
            foreach (JProperty jp in data.Properties())
            {
                paraRows.Add(jp.Name, jp.Value);
            }
            return paraRows;
        }
        /// <summary>
        /// 获取系统参数值
        /// </summary>
        /// <param name="sys_var_id"></param>
        /// <param name="defaultVal">0,1,2</param>
        /// <returns></returns>
        [HttpGet]
        public JObject GetSystemSetting(string sys_var_id, string defaultVal = "1")
        {
            // A new SysSettingService is created on each request.
            var _sysSetting = new Domain.Admin.Implement.SysSettingService();
            var val = _sysSetting.GetSystemValByVarId(sys_var_id, defaultVal);
            // Only the exact string "1" becomes true and every other value becomes false; if the
            // service returns defaultVal, the default "1" makes the answer true.
            return JObject.FromObject(new { data = val == "1" });
        }
        /// <summary>
        /// 获取系统参数值
        /// </summary>
        /// <param name="sys_var_id"></param>
        /// <param name="defaultVal"></param>
        /// <returns></returns>
        [HttpGet]
        public JObject GetSystemSettingValue(string sys_var_id, string defaultVal = "1")
        {
            var _sysSetting = new Domain.Admin.Implement.SysSettingService();
            var val = _sysSetting.GetSystemValByVarId(sys_var_id, defaultVal);
            // The raw setting string is returned under "data", so callers that need values other
            // than "1" can read them here instead of from GetSystemSetting.
            return JObject.FromObject(new { data = val });
        }
        /// <summary>
        /// 是否是项目部角色
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JObject GetIsProjectCode()
        {
            // Neither this action nor the two settings actions above has a try block, so a service
            // exception reaches the Web API pipeline rather than being turned into a response DTO.
            var operService = new Domain.Admin.Implement.OperService();
            bool roleId = operService.CheckIsProjectRole(CurrentOperId);
            // The role check is sent as the string "1" or "0", not as the JSON boolean that
            // GetSystemSetting returns.
            return JObject.FromObject(new { data = roleId ? "1" : "0"});
        }
        #endregion

        #region 加载下拉选项
        /// <summary>
        /// 获取下拉选项列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GridResponseDTO<ItemDTO> LoadSelectItems([FromBody]JObject data)
        {
            // Requires "rows", "page", "id" and "type", checked in that order, so the message
            // names the first missing key.
            GridResponseDTO<ItemDTO> gridRes = new GridResponseDTO<ItemDTO>();
            try
            {
                if (data == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "data");
                    return gridRes;
                }
                if (data["rows"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "rows");
                    return gridRes;
                }
                if (data["page"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "page");
                    return gridRes;
                }
                if (data["id"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "id");
                    return gridRes;
                }
                if (data["type"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "type");
                    return gridRes;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                // "loadAll" is optional and false by default; when it is true, page and rows are
                // both set to null, so ComAS receives no paging values.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                var id = data["id"].ToObject<string>();
                var type = data["type"].ToObject<string>();
                var paraRows = new Dictionary<string, string>();
                paraRows.Add("CurrentBranchNo", CurrentBranchNo);
                paraRows.Add("IsBranchLeague", GlobalContext.Gvar.IsBranchLeague.ToString());
                paraRows.Add("BranchHeader", GlobalContext.Gvar.BranchHeader);
                paraRows.Add("TradeType", CurrentBranchTradeType);
                paraRows.Add("OperId", CurrentOperId);
                paraRows.Add("IsSupVisible", CurrentBranchSupVisible.ToString());
                var para = CreateQueryParamDic(data);
                int total;
                // ComAS receives the type, the id, the parameters built from the body, the current
                // operator and branch, and the paging values, and it reports total separately from
                // the list.
                var list = ComAS.LoadSelectItems(type, id, para, CurrentOperId, CurrentBranchNo, page, rows, out total);
                // With loadAll the number of returned items replaces the reported total, e.g. 42
                // items give total 42.
                if (loadAll) total = list.Count;
                // Here total is copied only when rows exist, so for an empty result it stays at
                // the DTO's initial value, unlike the payment-way grids, which copy it in every
                // case.
                if (list != null && list.Count > 0)
                {
                    gridRes.rows.AddRange(list);
                    gridRes.total = total;
                }
                return gridRes;
            }
            catch (Exception ex)
            {
                gridRes.success = false;
                gridRes.message = ex.Message;
                return gridRes;
            }
        }
        #endregion

        #region 通用商品信息
        /// <summary>
        /// 根据款号获取商品信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryOneResponseDTO<ItemDTO> LoadSelectItemById([FromBody]JObject data)
        {
            // Looks up one item by its style number, using an unpaged ComAS query built from the
            // body's parameters.
            var queryRes = new QueryOneResponseDTO<ItemDTO>();
            try
            {
                if (data == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(Message.ArgNull, "data");
                    return queryRes;
                }
                if (data["id"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(Message.ArgNull, "id");
                    return queryRes;
                }
                var id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    queryRes.success = false;
                    queryRes.message = string.Format("请输入款号！", id);
                    return queryRes;
                }
                int? page = null, rows = null;
                int total;
                var para = CreateQueryParamDic(data);
                // The item number filter is filled from id: if the key is absent it is added, and
                // if it is present but empty it is overwritten. For example,
                // {"id":"A01","itemNo":""} searches itemNo "A01", while a non-empty itemNo is kept
                // even if it differs from id.
                if (!para.Keys.Contains("itemNo"))
                {
                    para.Add("itemNo", id);
                }
                else
                {
                    if (string.IsNullOrEmpty(System.Convert.ToString(para["itemNo"])))
                    {
                        para["itemNo"] = id;
                    }
                }
                // This overload takes no type or id, and page and rows stay null, so the result is
                // not paged and total is not used afterwards.
                var list = ComAS.LoadSelectItems(para, CurrentOperId, CurrentBranchNo, page, rows, out total);
                if (list != null && list.Count > 0)
                {
                    // More than one match returns no data but the count, e.g. 2; a single match is
                    // returned as data with count 1.
                    if (list.Count > 1)
                    {
                        queryRes.data = null;
                        queryRes.count = list.Count;
                    }
                    else
                    {
                        queryRes.data = list[0];
                        queryRes.count = list.Count;
                    }
                }
                else
                {
                    // No match sets count 0 and a not-found message naming the id; success keeps
                    // the DTO's initial value.
                    queryRes.data = null;
                    queryRes.count = 0;
                    queryRes.message = string.Format("款号【{0}】不存在！", id);
                }
                return queryRes;
            }
            catch (Exception ex)
            {
                queryRes.success = false;
                queryRes.message = ex.Message;
                return queryRes;
            }
        }
        #endregion

        #region 业务类型

        /// <summary>
        /// 根据业务类型编码获取业务类型信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<TransTypeDTO> QueryTransTypeById([FromBody]JObject data)
        {
            // Looks up a trans type by code; a blank code gets the prompt to enter a trans type
            // code.
            var queryRes = new QueryOneResponseDTO<TransTypeDTO>();
            try
            {
                if (data == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(Message.ArgNull, "data");
                    return queryRes;
                }
                if (data["id"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(Message.ArgNull, "id");
                    return queryRes;
                }
                var id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    queryRes.success = false;
                    queryRes.message = string.Format("请输入业务类型编码！", id);
                    return queryRes;
                }
                // ComAS returns a list here rather than a count, and the action derives the same
                // three outcomes from its size.
                var list = ComAS.QueryTransTypeById(id);
                if (list != null && list.Count > 0)
                {
                    if (list.Count > 1)
                    {
                        queryRes.data = null;
                        queryRes.count = list.Count;
                    }
                    else
                    {
                        queryRes.data = list[0];
                        queryRes.count = list.Count;
                    }
                }
                else
                {
                    // An empty or null list gives count 0 and a not-found message naming the id,
                    // without changing success.
                    queryRes.data = null;
                    queryRes.count = 0;
                    queryRes.message = string.Format("业务类型【{0}】不存在！", id);
                }
                return queryRes;
            }
            catch (Exception ex)
            {
                queryRes.success = false;
                queryRes.message = ex.Message;
                return queryRes;
            }
        }
        /// <summary>
        /// 根据条件，获取业务类型列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<TransTypeDTO> QueryTransTypes([FromBody]JObject data)
        {
            // Lists trans types with optional loadAll and query, requiring "rows" and "page" as
            // the other grids do.
            GridResponseDTO<TransTypeDTO> gridRes = new GridResponseDTO<TransTypeDTO>();
            try
            {
                if (data == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "data");
                    return gridRes;
                }
                if (data["rows"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "rows");
                    return gridRes;
                }
                if (data["page"] == null)
                {
                    gridRes.success = false;
                    gridRes.message = string.Format(Message.ArgNull, "page");
                    return gridRes;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                // As in LoadSelectItems, loadAll nulls both paging values before the ComAS call.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total;
                var list = ComAS.QueryTransTypes(query, page, rows, out total);
                
                // A fixed entry with id "LP" is appended after the query on every call and every
                // page, whatever the query text. For example, a paged call that returns 10 rows
                // with total 37 sends 11 rows and total 37, while loadAll with 5 matches sends 6
                // rows and total 6, because the count is taken after the append.
                list.Add(new TransTypeDTO()
                {
                    id = "LP",
                    name = "会员兑换礼品"
                });
                if (loadAll) total = list.Count;
                if (list != null && list.Count > 0)
                {
                    gridRes.rows.AddRange(list);
                }
                // total is copied whether or not rows were added.
                gridRes.total = total;
                return gridRes;
            }
            catch (Exception ex)
            {
                gridRes.success = false;
                gridRes.message = ex.Message;
                return gridRes;
            }
        }
        #endregion

        #region 会员等级信息
        /// <summary>
        /// 根据会员等级ID获取会员等级信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<VipTypeDTO> QueryVipTypeById([FromBody]JObject data)
        {
            // Looks up a member level by code, restricting the search to the current area when
            // area-based management is switched on.
            var queryRes = new QueryOneResponseDTO<VipTypeDTO>();
            try
            {
                if (data == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(Message.ArgNull, "data");
                    return queryRes;
                }
                if (data["id"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(Message.ArgNull, "id");
                    return queryRes;
                }
                var id = data["id"].ToObject<string>();
                // "isShowAllOption" is optional and false by default; it is read before the id
                // check and forwarded to ComAS unchanged.
                var isShowAllOption = false;
                if (data["isShowAllOption"] != null)
                {
                    isShowAllOption = data["isShowAllOption"].ToObject<bool>();
                }
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    queryRes.success = false;
                    queryRes.message = string.Format("请输入等级编码！", id);
                    return queryRes;
                }
                List<VipTypeDTO> list;
                // Area scoping applies only when the setting "vip_manage_by_area" equals "1", with
                // "0" as its default. In that case the area number is passed when the branch is
                // not "0000" or IsAreaLogin is set, and null otherwise. For example, setting "1"
                // with branch "0000" and no area login passes null, and setting "0" passes null
                // for every branch.
                bool isAreaLogin = _sysSetting.GetSystemValByVarId("vip_manage_by_area", "0") == "1";
                if (isAreaLogin)
                {
                    if (this.CurrentBranchNo != "0000" || this.IsAreaLogin)
                    {
                        // CurrentAreaNo is the value sent to ComAS as the area filter.
                        list = ComAS.QueryVipTypeById(id, CurrentAreaNo, isShowAllOption);
                    }
                    else
                    {
                        list = ComAS.QueryVipTypeById(id, null, isShowAllOption);
                    }
                }
                else
                {
                    list = ComAS.QueryVipTypeById(id, null, isShowAllOption);
                }


                // The list size is turned into count and data the same way as in
                // QueryTransTypeById: several matches give no data, one gives the record, none
                // gives a not-found message.
                if (list != null && list.Count > 0)
                {
                    if (list.Count > 1)
                    {
                        queryRes.data = null;
                        queryRes.count = list.Count;
                    }
                    else
                    {
                        queryRes.data = list[0];
                        queryRes.count = list.Count;
                    }
                }
                else
                {
                    queryRes.data = null;
                    queryRes.count = 0;
                    queryRes.message = string.Format("会员等级【{0}】不存在！", id);
                }
                return queryRes;
            }
            catch (Exception ex)
            {
                // As in the other lookups, an exception becomes success false with its message.
                queryRes.success = false;
                queryRes.message = ex.Message;
                return queryRes;
            }
        }
        #endregion
    }
}
