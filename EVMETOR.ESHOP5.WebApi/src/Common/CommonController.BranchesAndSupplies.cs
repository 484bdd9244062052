/*
 * Web API endpoints for looking up branches, order statuses, suppliers and supply customers. Every
 * endpoint takes a JSON body as a JObject and checks its required keys, returning success = false
 * with a Message.ArgNull text naming the first missing key. Optional keys are read with defaults.
 * All endpoints except QueryOrderStatus then add the caller's session values (CurrentBranchNo,
 * CurrentOperId, IsAreaLogin, CurrentAreaNo, CurrentBranchTradeType) and GlobalContext.Gvar
 * settings, and hand the query to ComAS, or to SSAppService for SS documents. The result is shaped
 * into a single-record, list or paged grid response, and any exception becomes success = false
 * carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.PublicComponent;
using System.Web.Http.Results;
using Evmetor.Payments;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    public partial class CommonController : BaseController
    {

        /// <summary>
        /// 依分店编码及关键字查分店资料
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchesForSupplierSettlementByKeyword([FromBody] JObject data)
        {
            // The response is created before the try block so the catch block can mark the same
            // object as failed and return it.
            var response = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // Only clsNo is required here; id and the other keys fall back to defaults when
                // absent.
                if (data["clsNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "clsNo");
                    return response;
                }

                // Paging starts at 10 rows on page 0, but because loadAll is fixed to true, rows
                // and page are both replaced by null before the service call.
                int? rows = 10;
                int? page = 0;

                var loadAll = true;

                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                // An absent id becomes an empty string, which is passed to the service and also
                // shown in the not-found message.
                var id = data["id"] == null ? "" : data["id"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var chainStoreType = data["chainStoreType"] == null ? null : data["chainStoreType"].ToObject<string>();
                var tradeType = data["tradeType"] == null ? null : data["tradeType"].ToObject<string>();

                var totalCount = 0;
                var list = new List<BranchDTO>();

                var branchHeader = GlobalContext.Gvar.BranchHeader;
                
                // param is replaced by the dictionary CreateQueryParams builds from the request
                // body. The session values are then added under fixed keys. Dictionary.Add throws
                // ArgumentException on a duplicate key, which the catch block would report as the
                // message.
                var param = new Dictionary<string, JToken>();
                param = CreateQueryParams(data);
                param.Add("CurrentOperId", JToken.FromObject(CurrentOperId));
                param.Add("CurrentBranchNo", JToken.FromObject(CurrentBranchNo));
                param.Add("CurrentAreaNo", JToken.FromObject(CurrentAreaNo));
                param.Add("IsAreaLogin", JToken.FromObject(IsAreaLogin));
                param.Add("CurrentBranchTradeType", JToken.FromObject(CurrentBranchTradeType));
                param.Add("BranchHeader", JToken.FromObject(branchHeader));
                // The service receives the branch number and header both as arguments and inside
                // param. totalCount is passed by ref, and the service may set it.
                var xxx = ComAS.QueryBranchesForSupplierSettlement(CurrentBranchNo, branchHeader, false, clsNo, id, page, rows, ref totalCount, param);

                // Results are sorted by id so the single match or the count below is taken from a
                // stable order.
                list = xxx.OrderBy(t => t.id).ToList();

                // totalCount is overwritten with the number of rows actually returned, replacing
                // whatever the service wrote through ref.
                totalCount = list.Count;

                // Exactly one match returns that branch in data. Several matches return only the
                // count, with data null: for example 3 matches give data = null and count = 3, so
                // the caller must narrow the keyword. success is not changed in either case.
                if (list.Count > 0)
                {
                    if (list.Count > 1)
                    {
                        response.data = null;
                        response.count = list.Count;
                    }
                    else
                    {
                        response.data = list[0];
                        response.count = list.Count;
                    }
                }
                else
                {
                    response.data = null;
                    // With no match, the message names the requested id. An absent id yields empty
                    // brackets in the text.
                    response.message = $"分店【{id}】不存在！";
                    response.count = 0;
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
        ///  分店查询
        /// </summary>
        /// <param name="data">
        ///  transNo： 单据编码
        ///  tradeType：交易商类型
        ///  clsNo：经营类型
        ///  query：搜索关键字
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<BranchDTO> MQueryBranches([FromBody] JObject data)
        {
            // Returns every matching branch as a plain list, without paging or a total.
            var response = new QueryListResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // tradeType, filterTradeType and clsNo must all be present; query, chainStoreType
                // and transNo are optional.
                if (data["tradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "tradeType");
                    return response;
                }

                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "filterTradeType");
                    return response;
                }

                if (data["clsNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "clsNo");
                    return response;
                }

                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                // chainStoreType defaults to "0" here, unlike the first endpoint, where it stays
                // null.
                var chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();

                // CTradeType is the trade type of the logged-in branch. It is passed alongside the
                // request's tradeType and filterTradeType, which describe the branches being
                // searched for.
                string CTradeType = CurrentBranchTradeType;

                int totalCount;
                List<BranchDTO> list = new List<BranchDTO>();

                // A transNo of "SS" routes the query to a new SSAppService instance. Any other or
                // absent transNo uses ComAS, which takes two extra trailing arguments, "0" and "".
                // Both calls pass null for page and rows, so neither is paged.
                if (data["transNo"] != null && data["transNo"].ToObject<string>() == "SS")
                {
                    //场地调拨(大)
                    list = (new EVMETOR.ESHOP5.Application.Wsm.SSAppService()).QueryBranches(CurrentBranchNo, CTradeType, IsAreaLogin, CurrentAreaNo, clsNo, tradeType, filterTradeType, query, null, null, out totalCount, CurrentOperId, chainStoreType);
                }
                else
                {
                    list = ComAS.QueryBranches(CurrentBranchNo, CTradeType, IsAreaLogin, CurrentAreaNo, clsNo, tradeType, filterTradeType, query, null, null, out totalCount, CurrentOperId, chainStoreType, "0", "");
                }

                // Both service paths are sorted by id here, so the order the client sees does not
                // depend on which service answered.
                list = list.OrderBy(t => t.id).ToList();

                // Only the rows are returned. totalCount from the service is not copied into the
                // response.
                response.data.AddRange(list);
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
        /// 存货查询专用
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranchesStockQuery([FromBody] JObject data)
        {
            // Paged branch lookup for stock queries, returning rows plus a total for a grid.
            var response = new GridResponseDTO<BranchDTO>();

            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // rows and page must be present even when loadAll is sent, although loadAll later
                // discards them.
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

                if (data["tradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "tradeType");
                    return response;
                }

                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "filterTradeType");
                    return response;
                }

                if (data["clsNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "clsNo");
                    return response;
                }

                // ToObject<int?> turns an explicit JSON null into a null int, which the service
                // receives as no paging value.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                // loadAll defaults to false. When true, both paging values become null and the
                // full result set is requested.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                // status is optional, and whether it is empty decides which ComAS overload runs
                // below.
                var status = data["status"] == null ? "" : data["status"].ToObject<string>();

                var totalCount = 0;
                var list = new List<BranchDTO>();

                // These values come from the global context rather than the controller's session
                // properties, so TradeType here is read separately from CurrentBranchTradeType.
                var IsBranchLeague = GlobalContext.Gvar.IsBranchLeague;
                var BranchHeader = GlobalContext.Gvar.BranchHeader;
                var TradeType = GlobalContext.Gvar.TradeType;

                // An empty status uses the overload that takes the global trade type, branch
                // header and operator id. Any non-empty status, for example "1", uses the overload
                // that takes IsBranchLeague and passes status as a filter.
                if (string.IsNullOrEmpty(status) || status == null)
                {
                    list = ComAS.QueryBranchesStockQuery(CurrentBranchNo, TradeType, BranchHeader, CurrentOperId, IsAreaLogin, CurrentAreaNo, clsNo, tradeType, filterTradeType, query, page, rows, out totalCount);
                }
                else
                {
                    list = ComAS.QueryBranchesStockQuery(CurrentBranchNo, IsBranchLeague, IsAreaLogin, CurrentAreaNo, clsNo, tradeType, filterTradeType, status, query, page, rows, out totalCount);
                }

                // When everything is loaded, the total is the number of rows returned; for example
                // 37 rows give total = 37. Otherwise the total the service reported for all pages
                // is kept, so a grid can page through it.
                if (loadAll)
                {
                    totalCount = list.Count;
                }
                // Rows are copied only when the list is non-null and non-empty. The total is
                // written either way.
                if (list != null && list.Count > 0)
                {
                    response.rows.AddRange(list);
                }
                response.total = totalCount;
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
        ///  获取单据状态,收货状态
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<OrderStatusDTO> QueryOrderStatus([FromBody] JObject data)
        {
            // Returns the fixed set of order and receipt statuses, optionally filtered by a
            // keyword.
            var response = new GridResponseDTO<OrderStatusDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // tradeType, filterTradeType and clsNo are checked for presence as in the branch
                // lookups. The status list itself is built in memory below, not queried through
                // ComAS.
                if (data["tradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "tradeType");
                    return response;
                }

                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "filterTradeType");
                    return response;
                }

                if (data["clsNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "clsNo");
                    return response;
                }

                // Five statuses with ids "0" to "4", covering pending and the partial and full
                // shipped and received states.
                var orderStatus = new List<OrderStatusDTO>
                {
                    new OrderStatusDTO{id = "0",name="待处理"},
                    new OrderStatusDTO{id = "1",name="全部发货"},
                    new OrderStatusDTO{id = "2",name="部分发货"},
                    new OrderStatusDTO{id = "3",name="部分收货"},
                    new OrderStatusDTO{id = "4",name="全部收货"},
                };

                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();

                int totalCount = 0;
                List<OrderStatusDTO> finalOrderStatus = new List<OrderStatusDTO>();
                // A null, empty or whitespace-only query returns all five statuses.
                if (string.IsNullOrWhiteSpace(query))
                {
                    finalOrderStatus = orderStatus;
                }
                else
                {
                    // The keyword is matched as a substring of either the id or the name using
                    // ordinal comparison. For example "部分" matches ids "2" and "3", while "4"
                    // matches only id "4".
                    finalOrderStatus = orderStatus.Where(u => u.id.Contains(query) || u.name.Contains(query)).ToList();
                }

                // The total is set only when loadAll is true. Without loadAll the rows are still
                // filled but total stays 0; for example query "部分" without loadAll returns two
                // rows with total 0.
                if (loadAll)
                {
                    totalCount = finalOrderStatus.Count;
                }
                response.rows.AddRange(finalOrderStatus);
                response.total = totalCount;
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
        ///  不限制
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranchesNotlimited([FromBody] JObject data)
        {
            // Paged branch lookup that, unlike the stock-query endpoint, passes no status, trade
            // type, branch header or operator id to the service.
            var response = new GridResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // Same required keys as QueryBranchesStockQuery: rows, page, tradeType,
                // filterTradeType and clsNo.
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

                if (data["tradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "tradeType");
                    return response;
                }

                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "filterTradeType");
                    return response;
                }

                if (data["clsNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "clsNo");
                    return response;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                // loadAll clears paging exactly as in the stock-query endpoint.
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                var totalCount = 0;
                List<BranchDTO> list = new List<BranchDTO>();

                // The service reports its own total through out. That total is kept unless loadAll
                // replaces it with the row count below.
                list = ComAS.QueryBranchesNotlimited(CurrentBranchNo, IsAreaLogin, CurrentAreaNo, clsNo, tradeType, filterTradeType, query, page, rows, out totalCount);
                if (loadAll)
                {
                    totalCount = list.Count;
                }
                if (list != null && list.Count > 0)
                {
                    response.rows.AddRange(list);
                }
                response.total = totalCount;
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
        /// 按编码精确查一笔供应商
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<SupplyDTO> QuerySupplyById([FromBody] JObject data)
        {
            // Exact supplier lookup by code. It returns the record only when the service reports
            // exactly one match.
            var response = new QueryOneResponseDTO<SupplyDTO>();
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

                // id is present at this point, and its value is converted to a string before the
                // blank check.
                var id = data["id"].ToObject<string>();

                // A whitespace-only code is rejected with a prompt to enter the supplier code. The
                // trimmed value is used only for this check, and the original id is passed to the
                // service.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    response.success = false;
                    response.message = string.Format("请输入供应商编码！");
                    return response;
                }

                var model = new SupplyDTO();
                string msg = "";

                // paramD carries the session and global settings as strings for the service to
                // apply its visibility rules.
                var paramD = new Dictionary<string, string>();
                paramD.Add("branch_no", CurrentBranchNo);
                paramD.Add("IsBranchLeague", GlobalContext.Gvar.IsBranchLeague.ToString());
                paramD.Add("IsAreaOper", GlobalContext.Gvar.IsAreaOper.ToString());
                paramD.Add("BranchAearNo", GlobalContext.Gvar.CBranchAearNo);
                paramD.Add("BranchHeader", GlobalContext.Gvar.BranchHeader);
                paramD.Add("TradeType", CurrentBranchTradeType);
                paramD.Add("OperId", CurrentOperId);
                paramD.Add("IsSupVisible", CurrentBranchSupVisible.ToString());

                // The role and mode flags are encoded as "1" or "0". The operator id is taken from
                // the global context, while paramD above uses the controller's CurrentOperId.
                var isProjectRole = GlobalContext.Gvar.IsProjectRole ? "1" : "0";
                var isSupermarketMode = GlobalContext.Gvar.IsSupermarketMode ? "1" : "0";
                var operId = EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.OperId;

                // The return value is treated as the number of matching suppliers. model receives
                // the record through out, and msg may be filled by the service through ref.
                var index = ComAS.QuerySupplyById(id, CurrentBranchNo, isProjectRole, isSupermarketMode, operId, out model, ref msg, paramD);

                // Zero or several matches return the count and the service's message with no data;
                // for example 2 matches give count = 2 and data unset. Any other value returns the
                // model with count 1.
                if (index == 0 || index > 1)
                {
                    response.count = index;
                    response.message = msg;
                }
                else
                {
                    response.data = model;
                    response.count = 1;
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
        /// 按编码精确查一笔供应商
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<SupplyDTO> QueryBalanceSupplyById([FromBody] JObject data)
        {
            // Exact supplier lookup for balance purposes, filtered by optional saleWay and
            // balanceFlag values instead of the paramD settings dictionary.
            var response = new QueryOneResponseDTO<SupplyDTO>();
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

                var id = data["id"].ToObject<string>();

                if (string.IsNullOrEmpty(id.Trim()))
                {
                    response.success = false;
                    response.message = string.Format("请输入供应商编码！");
                    return response;
                }

                var model = new SupplyDTO();
                string msg = "";
                // balanceFlag and saleWay default to empty strings and are passed to the service
                // ahead of the branch number.
                var balanceFlag = data["balanceFlag"] == null ? "" : data["balanceFlag"].ToObject<string>();

                var saleWay = data["saleWay"] == null ? "" : data["saleWay"].ToObject<string>();

                var isProjectRole = GlobalContext.Gvar.IsProjectRole ? "1" : "0";
                var isSupermarketMode = GlobalContext.Gvar.IsSupermarketMode ? "1" : "0";
                var operId = EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.OperId;

                // The count in index is interpreted the same way as in QuerySupplyById: only a
                // single match fills data.
                var index = ComAS.QueryBalanceSupplyById(id, saleWay, balanceFlag, CurrentBranchNo, isProjectRole, isSupermarketMode, operId, out model, ref msg);

                if (index == 0 || index > 1)
                {
                    response.count = index;
                    response.message = msg;
                }
                else
                {
                    response.data = model;
                    response.count = 1;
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
        /// 按编码精确查一笔供应客户
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<SupplyCustomerDTO> QuerySupplyCustomerById([FromBody] JObject data)
        {
            // Exact supply-customer lookup by code. The service receives only the code, with no
            // branch or operator context.
            var response = new QueryOneResponseDTO<SupplyCustomerDTO>();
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

                var id = data["id"].ToObject<string>();

                // Uses the same whitespace check and the same supplier-code prompt text as the
                // supplier lookups.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    response.success = false;
                    response.message = string.Format("请输入供应商编码！");
                    return response;
                }

                var model = new SupplyCustomerDTO();
                string msg = "";

                // index, model and msg follow the same convention as the supplier lookups: zero or
                // several matches return count and message, and a single match returns the record.
                var index = ComAS.QuerySupplyCustomerById(id, out model, ref msg);

                if (index == 0 || index > 1)
                {
                    response.count = index;
                    response.message = msg;
                }
                else
                {
                    response.data = model;
                    response.count = 1;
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
        /// 多笔查询供应商
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<SupplyDTO> QuerySupplies([FromBody] JObject data)
        {
            // Paged supplier search for a grid, with optional keyword, class number and status
            // filters.
            var response = new GridResponseDTO<SupplyDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // rows and page are required even if loadAll will clear them.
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

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                // query, clsNo and status default to empty strings when absent.
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var status = data["status"] == null ? "" : data["status"].ToObject<string>();

                // The settings dictionary holds the same entries as in QuerySupplyById, plus the
                // two role and mode flags, which that endpoint passes as separate arguments.
                var param = new Dictionary<string, string>();
                param.Add("branch_no", CurrentBranchNo);
                param.Add("IsBranchLeague", GlobalContext.Gvar.IsBranchLeague.ToString());
                param.Add("IsAreaOper", GlobalContext.Gvar.IsAreaOper.ToString());
                param.Add("BranchAearNo", GlobalContext.Gvar.CBranchAearNo);
                param.Add("BranchHeader", GlobalContext.Gvar.BranchHeader);
                param.Add("TradeType", CurrentBranchTradeType);
                param.Add("OperId", CurrentOperId);
                param.Add("IsSupVisible", CurrentBranchSupVisible.ToString());

                param.Add("isProjectRole", GlobalContext.Gvar.IsProjectRole ? "1" : "0");
                param.Add("isSupermarketMode", GlobalContext.Gvar.IsSupermarketMode ? "1" : "0");
                var totalCount = 0;
                List<SupplyDTO> list = new List<SupplyDTO>();

                // The service receives a null page and null rows when loadAll is set. totalCount
                // is passed by ref, starting at 0, for the service to fill.
                list = ComAS.QuerySupplies(clsNo, query, page, rows, status, CurrentBranchNo, ref totalCount, param);

                // With loadAll the total is the returned row count. Otherwise the service's figure
                // for all pages is reported.
                if (loadAll)
                {
                    totalCount = list.Count;
                }

                if (list != null && list.Count > 0)
                {
                    response.rows.AddRange(list);
                }
                response.total = totalCount;
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
    }
}
