/*
 * Exposes POST endpoints that look up suppliers, customers, inventory check sheet numbers,
 * supplier and customer area trees, and base codes. Each endpoint takes a JSON object body, checks
 * the keys it requires, reads optional keys with defaults, adds operator, branch and area values
 * from the controller's current-session members, and hands the query to ComAS. Results are wrapped
 * in one of four shapes: a grid response (rows plus total), a tree response (pid plus nodes), a
 * single-record response (data plus count) or a list response. Every endpoint catches all
 * exceptions and returns them as success=false with the exception text instead of letting them
 * escape. The paged endpoints share a loadAll switch that clears paging before the call and takes
 * the total from the returned list length afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Http;
using System.Net.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    /// <summary>
    /// 公共API控制器
    /// </summary>
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// 关联供应商（经价货流）查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<SupplyDTO> QueryBalanceSupplies([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // The response is created before the try block so the catch block can fill in and
            // return the same object; errors reach the client inside the payload, not as an HTTP
            // failure status.
            GridResponseDTO<SupplyDTO> response = new GridResponseDTO<SupplyDTO>();
            try
            {
                // Required keys are checked in a fixed order (data, then rows, then page), and the
                // first missing one ends the request with Message.ArgNull formatted with that
                // key's name.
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
                // The "rows" key carries the page size, not row data; reading it as int? lets a
                // JSON null arrive as null instead of failing the conversion.
                int? pageSize = data["rows"].ToObject<int?>(); ;
                int? page = data["page"].ToObject<int?>();
                // When loadAll is true, both paging values are forced to null before the call. For
                // example, {rows:20, page:3, loadAll:true} passes page=null and pageSize=null to
                // ComAS.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                pageSize = loadAll ? null : pageSize;
                page = loadAll ? null : page;
                // An absent filter key becomes an empty string, but a key that is present with a
                // JSON null value still yields null, because only the key's absence is tested.
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                string balanceFlag = data["balanceFlag"] == null ? "" : data["balanceFlag"].ToObject<string>();
                string saleWay = data["saleWay"] == null ? "" : data["saleWay"].ToObject<string>();
                int count = 0;

                // The session flags from GlobalContext.Gvar are passed as the strings "1" and "0"
                // rather than as booleans, together with the operator id.
                string isProjectRole = GlobalContext.Gvar.IsProjectRole ? "1" : "0";
                string isSupermarketMode = GlobalContext.Gvar.IsSupermarketMode ? "1" : "0";
                string operNo = GlobalContext.Gvar.OperId;
                
                // count comes back through the out parameter and becomes the grid total, unless
                // loadAll replaces it below.
                List<SupplyDTO> supplies = ComAS.QueryBalanceSupplies(clsNo, saleWay , query, balanceFlag,
                    CurrentBranchNo, isProjectRole, isSupermarketMode, operNo,
                    page, pageSize, out count);
                // With paging switched off, the list returned is the full result, so its length
                // overrides whatever count ComAS reported.
                if (loadAll)
                {
                    count = supplies.Count;
                }

                // Only a non-empty result is appended to response.rows, which is used here as an
                // existing list rather than assigned.
                if (supplies != null && supplies.Count > 0)
                {
                    response.rows.AddRange(supplies);
                }

                // total comes from count rather than rows.Count, so the two differ whenever ComAS
                // reports more matches than one page holds, e.g. 20 rows with a total of 45.
                response.total = count;
                return response;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed ToObject conversion of a malformed key such as
                // a non-numeric "rows", is reported only by its message text.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }


        /// <summary>
        /// 客户类别供应商(结算)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public GridResponseDTO<SupplyCustomerDTO> QuerySuppliesCustomers([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // Takes the same request shape as QueryBalanceSupplies but uses only the query and
            // clsNo filters. No operator, branch or session flag is passed, so this method does
            // not narrow the result by the caller's scope.
            GridResponseDTO<SupplyCustomerDTO> response = new GridResponseDTO<SupplyCustomerDTO>();
            try
            {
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
                int? pageSize = data["rows"].ToObject<int?>(); ;
                int? page = data["page"].ToObject<int?>();
                // loadAll works as in QueryBalanceSupplies: paging becomes null and the total is
                // taken from the returned list.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                pageSize = loadAll ? null : pageSize;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int count = 0;

                // The result type is SupplyCustomerDTO, and count comes back through the out
                // parameter as the grid total.
                List<SupplyCustomerDTO> supplies = ComAS.QuerySuppliesCustomers(clsNo, query, page, pageSize, out count);
                if (loadAll)
                {
                    // With loadAll the whole result is in the list, so its length replaces the
                    // reported count.
                    count = supplies.Count;
                }


                if (supplies != null && supplies.Count > 0)
                {
                    response.rows.AddRange(supplies);
                }

                // total is count rather than the number of rows added.
                response.total = count;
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
        /// 查询单号
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<CheckNoDTO> QueryCheckNos([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // Returns check sheet numbers within the branches the current login may see, sorted
            // and paged as the client asks.
            GridResponseDTO<CheckNoDTO> response = new GridResponseDTO<CheckNoDTO>();
            try
            {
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

                int? pageSize = data["rows"].ToObject<int?>(); ;
                int? page = data["page"].ToObject<int?>();
                // sort defaults to "sheet_no" and order to "desc" when absent. order is later
                // reduced to a bool where only the exact string "asc" means ascending, so "ASC" or
                // any other value sorts descending.
                string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "sheet_no";
                string order = data["order"] != null ? data["order"].ToObject<string>() : "desc";
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                pageSize = loadAll ? null : pageSize;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // chainStoreType defaults to "-1", the same default GrantBranches declares for its
                // type parameter, and it is passed through to that helper.
                string chainStoreType = data["chainStoreType"] == null ? "-1" : data["chainStoreType"].ToObject<string>();

                int count = 0;

                // Branch scope is resolved before the query: for an area login it is the area's
                // granted branch list, otherwise a one-item list with the current branch.
                List<string> grantBranches = GrantBranches(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, chainStoreType);

                // This empty list is always replaced by the result of one of the two queries
                // below.
                List<CheckNoDTO> checkNos = new List<CheckNoDTO>();

                // Reads the system setting isPDorZCbyHead with "0" as the fallback; only the exact
                // value "1" counts as on.
                SysSettingService settingService = new SysSettingService();
                bool ispdorzcbyhead = settingService.GetSystemValByVarId("isPDorZCbyHead", "0") == "1";
                // QueryCheckNosNewByOrder is used only when that setting is on and the current
                // branch number is "0000"; every other combination uses QueryCheckNosByOrder. Both
                // receive identical arguments, so switching between them changes only which ComAS
                // query runs.
                if(ispdorzcbyhead && CurrentBranchNo=="0000")
                {
                    checkNos = ComAS.QueryCheckNosNewByOrder(grantBranches, query, sort, order == "asc", page, pageSize, out count);
                }
                else
                {
                    checkNos = ComAS.QueryCheckNosByOrder(grantBranches, query, sort, order == "asc", page, pageSize, out count);
                }
                // In load-all mode the returned list length becomes the total, as in the other
                // paged endpoints.
                if (loadAll)
                {
                    count = checkNos.Count;
                }

                if (checkNos != null && checkNos.Count > 0)
                {
                    response.rows.AddRange(checkNos);
                }

                // total is the reported or recomputed count, not rows.Count.
                response.total = count;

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
        /// 查询单号(盘点表分析报表)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<CheckNoDTO> RptPDSheetAnalysisQueryCheckNos([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // Returns check sheet numbers for the check sheet analysis report, optionally filtered
            // by typeStatus.
            GridResponseDTO<CheckNoDTO> response = new GridResponseDTO<CheckNoDTO>();
            try
            {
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

                // Paging and loadAll are handled the same way as in QueryCheckNos, but no sort or
                // order keys are read.
                int? pageSize = data["rows"].ToObject<int?>(); ;
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                pageSize = loadAll ? null : pageSize;
                page = loadAll ? null : page;

                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string typeStatus = data["typeStatus"] == null ? "" : data["typeStatus"].ToObject<string>();
                // Unlike QueryCheckNos, scope is not expanded through GrantBranches. The area
                // flag, area number, current branch and branch trade type are passed directly to
                // ComAS.
                string branchTradeType = CurrentBranchTradeType;
                int count = 0;

                string branchNo = CurrentBranchNo;

                List<CheckNoDTO> checkNos = new List<CheckNoDTO>();

                // The first test already excludes "", so IsNullOrEmpty adds only the null case,
                // such as a JSON null typeStatus. A non-empty typeStatus selects the overload that
                // takes it; otherwise the overload without it is called with the same remaining
                // arguments.
                if (typeStatus != "" && !string.IsNullOrEmpty(typeStatus))
                {
                    checkNos = ComAS.RptPDSheetAnalysisQueryCheckNos(IsAreaLogin, CurrentAreaNo, branchNo,
                        branchTradeType, query, typeStatus, page, pageSize, out count);
                }
                else
                {
                    checkNos = ComAS.RptPDSheetAnalysisQueryCheckNos(IsAreaLogin, CurrentAreaNo, branchNo,
                        branchTradeType, query, page, pageSize, out count);
                }


                // With loadAll the list length replaces the count returned by whichever overload
                // ran.
                if (loadAll)
                {
                    count = checkNos.Count;
                }

                if (checkNos != null && checkNos.Count > 0)
                {
                    response.rows.AddRange(checkNos);
                }

                // total is set from count and may exceed the number of rows on this page.
                response.total = count;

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
        /// 获取查询单号权限
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <returns></returns>
        private List<string> GrantBranches(string operId, string branchNo, bool isArea, string areaNo, string type = "-1")
        {
            // Builds a new list on each call. For a non-area login it holds exactly one entry, the
            // given branchNo, and operId, areaNo and type are ignored.
            List<string> grantBranchList = new List<string>();
            if (isArea)
            {
                // 此处需返回区域下配置门店
                IOperGrantService iOperGrantService = new OperGrantService();
                // For an area login, the operator grant service returns a GrantBranch, and its
                // GrantBranchNoList replaces the empty list as the branches to query.
                GrantBranch grantBranch = iOperGrantService.GetGrantBranch1(operId, branchNo, isArea, areaNo,type);
                grantBranchList = grantBranch.GrantBranchNoList();
            }
            else
            {
                grantBranchList.Add(branchNo);
            }
            return grantBranchList;
        }

        /// <summary>
        /// 查询供应商地区
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public TreeResponseDTO<SupplyAreaDTO> QuerySupplyAreas([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // Loads one level of the supplier area tree: pid names the parent, and its child areas
            // are returned as tree nodes.
            TreeResponseDTO<SupplyAreaDTO> response = new TreeResponseDTO<SupplyAreaDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                // pid is the only required key; no paging keys are read for tree requests.
                if (data["pid"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "pid");
                    return response;
                }
                string pid = data["pid"].ToObject<string>();
                int areaTotal;
                // An empty filter and null paging are passed; areaTotal is filled through the out
                // parameter but not read afterwards.
                List<SupplyAreaDTO> customerAreaDTOs = ComAS.QuerySupplyAreas(pid, "", null, null, out areaTotal);
                // pid is echoed back even when no child areas are found, so an empty response
                // still says which parent was asked for.
                response.pid = pid;
                if (customerAreaDTOs != null && customerAreaDTOs.Count > 0)
                {
                    // Each area becomes a node keyed by its id, labelled by its name, created in
                    // the "closed" state and carrying the DTO. For example, {id:"01", name:"East"}
                    // becomes NewNode("01", "East", "closed", area).
                    List<TreeNode<SupplyAreaDTO>> nodes = customerAreaDTOs.Select(a => TreeNode<SupplyAreaDTO>.NewNode(a.id, a.name, "closed", a)).ToList();
                    response.nodes.AddRange(nodes);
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
        /// 根据客户编码查询客户
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<CustomerDTO> QueryCustomerById([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // Looks up one customer by code within a requested branch and reports how many
            // matched.
            QueryOneResponseDTO<CustomerDTO> response = new QueryOneResponseDTO<CustomerDTO>();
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
                // branch is required here, unlike in QueryBalanceCustomerById, and is passed to
                // ComAS alongside the session's current branch.
                if (data["branch"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "branch");
                    return response;
                }
                string branchNo = data["branch"].ToObject<string>();
                string customerId = data["id"].ToObject<string>();
                // An id made only of spaces counts as empty and is rejected with a prompt to enter
                // the customer code.
                if (string.IsNullOrEmpty(customerId.Trim()))
                {
                    response.success = false;
                    response.message = string.Format("请输入客户编码！");
                    return response;
                }

                // This placeholder is replaced through the out argument of the lookup.
                CustomerDTO customerDTO = new CustomerDTO();
                string message = "";
                // ComAS returns the number of matches and may set message through the ref
                // parameter; the operator, branch and area arguments carry the session scope.
                int count = ComAS.QueryCustomerById(customerId, CurrentOperId, CurrentBranchNo, IsAreaLogin, branchNo, CurrentAreaNo, out customerDTO, ref message);

                // Only exactly one match fills data. Zero or several matches copy the count and
                // ComAS's message but do not set success to false; for example, 2 matches return
                // count=2 with no data.
                if (count == 0 || count > 1)
                {
                    response.count = count;
                    response.message = message;
                }
                else
                {
                    response.data = customerDTO;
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
        /// 查询客户(基础信息)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<CustomerDTO> QueryCustomers([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // Takes page and rows like the other grid endpoints but reads no loadAll key, so the
            // paging values reach ComAS as given.
            GridResponseDTO<CustomerDTO> response = new GridResponseDTO<CustomerDTO>();
            try
            {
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

                // branch is required as an extra key and is passed to ComAS together with the
                // session operator, branch and area values.
                if (data["branch"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "branch");
                    return response;
                }
                string branchNo = data["branch"].ToObject<string>();
                int? pageSize = data["rows"].ToObject<int?>(); ;
                int? page = data["page"].ToObject<int?>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int count = 0;
                // count comes back through the out parameter and is used unchanged as the total.
                List<CustomerDTO> customers = ComAS.QueryCustomers(clsNo, query, CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, branchNo, page, pageSize, out count);


                if (customers != null && customers.Count > 0)
                {
                    response.rows.AddRange(customers);
                }

                response.total = count;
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
        /// 根据客户编码查询客户（经营客户）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<CustomerDTO> QueryBalanceCustomerById([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // Looks up one customer by code for balance purposes; only id is required, and the
            // branch comes from the session.
            QueryOneResponseDTO<CustomerDTO> response = new QueryOneResponseDTO<CustomerDTO>();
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
                string customerId = data["id"].ToObject<string>();
                // A whitespace-only id is rejected before any lookup, with the same prompt to
                // enter the customer code.
                if (string.IsNullOrEmpty(customerId.Trim()))
                {
                    response.success = false;
                    response.message = string.Format("请输入客户编码！");
                    return response;
                }
                // balanceFlag is optional and becomes an empty string when absent.
                string balanceFlag = data["balanceFlag"] == null ? "" : data["balanceFlag"].ToObject<string>();
                CustomerDTO customerDTO = new CustomerDTO();
                string message = "";
                // Here message is an out parameter rather than ref, and the lookup also uses the
                // branch trade type and area scope.
                int count = ComAS.QueryBalanceCustomerById(customerId, CurrentBranchNo, balanceFlag,
                    CurrentOperId, CurrentBranchTradeType,
                    IsAreaLogin, CurrentAreaNo,
                    out customerDTO, out message);

                // Same outcome rule as QueryCustomerById: data is filled only for exactly one
                // match; otherwise the count and message are returned without a failure flag.
                if (count == 0 || count > 1)
                {
                    response.count = count;
                    response.message = message;
                }
                else
                {
                    response.data = customerDTO;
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
        /// 查询客户（经营客户）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<CustomerDTO> QueryBalanceCustomers([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // Paged customer list with clsNo, query and balanceFlag filters; it reads no loadAll
            // key, so paging is always passed through.
            GridResponseDTO<CustomerDTO> response = new GridResponseDTO<CustomerDTO>();
            try
            {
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
                int? pageSize = data["rows"].ToObject<int?>(); ;
                int? page = data["page"].ToObject<int?>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                string balanceFlag = data["balanceFlag"] == null ? "" : data["balanceFlag"].ToObject<string>();
                int count = 0;
                // Operator, branch trade type, current branch and area scope are all sent, and
                // count becomes the total.
                List<CustomerDTO> customers = ComAS.QueryBalanceCustomers(clsNo, query, balanceFlag, CurrentOperId, CurrentBranchTradeType, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, page, pageSize, out count);


                if (customers != null && customers.Count > 0)
                {
                    response.rows.AddRange(customers);
                }

                response.total = count;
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
        /// 查询客户地区
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public TreeResponseDTO<CustomerAreaDTO> QueryCustomerAreas([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // Loads one level of the customer area tree, children of pid, in the same node shape
            // as QuerySupplyAreas.
            TreeResponseDTO<CustomerAreaDTO> response = new TreeResponseDTO<CustomerAreaDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["pid"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "pid");
                    return response;
                }
                string pid = data["pid"].ToObject<string>();
                // This lookup takes only pid, with no filter, paging or count argument.
                List<CustomerAreaDTO> customerAreaDTOs = ComAS.QueryCustomerAreas(pid);

                // pid is echoed back whether or not any child areas are found.
                response.pid = pid;
                if (customerAreaDTOs != null && customerAreaDTOs.Count > 0)
                {
                    // Each area becomes a "closed" node with its id, its name and the DTO
                    // attached.
                    List<TreeNode<CustomerAreaDTO>> nodes = customerAreaDTOs.Select(a => TreeNode<CustomerAreaDTO>.NewNode(a.id, a.name, "closed", a)).ToList();
                    response.nodes.AddRange(nodes);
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
        /// 根据代码类型单价查询基础代码
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<BaseCodeDTO> QueryBaseCodeById([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // Resolves one base code by id within a code type; the number of matches decides the
            // response.
            QueryOneResponseDTO<BaseCodeDTO> response = new QueryOneResponseDTO<BaseCodeDTO>();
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
                // typeNo is required here, whereas QueryBaseCodes treats it as optional.
                if (data["typeNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "typeNo");
                    return response;
                }
                string id = data["id"].ToObject<string>();
                // A whitespace-only id is rejected with the message text shown.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    response.success = false;
                    response.message = string.Format("请输入原因编码！", id);
                    return response;
                }
                string typeNo = data["typeNo"] == null ? "" : data["typeNo"].ToObject<string>();
                // The lookup returns a list rather than a single item, so duplicates under one id
                // and type are visible to this method.
                List<BaseCodeDTO> baseCodeDTOs = ComAS.QueryBaseCodeById(id, typeNo);

                if (baseCodeDTOs != null && baseCodeDTOs.Count > 0)
                {
                    // Several matches give data=null with count set to the number found, e.g. 3
                    // matches give count=3; exactly one gives that item with count=1.
                    if (baseCodeDTOs.Count > 1)
                    {
                        response.data = null;
                        response.count = baseCodeDTOs.Count;
                    }
                    else
                    {
                        response.data = baseCodeDTOs[0];
                        response.count = baseCodeDTOs.Count;
                    }

                }
                else
                {
                    // A null or empty result gives count 0 and a message saying the base code does
                    // not exist or has been disabled, while success is left unchanged.
                    response.data = null;
                    response.count = 0;
                    response.message = string.Format("基础代码【{0}】不存在或已被停用！", id);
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
        /// 查询基础代码
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<BaseCodeDTO> QueryBaseCodes([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // Paged base-code grid filtered by query and optional typeNo, with the usual loadAll
            // handling.
            GridResponseDTO<BaseCodeDTO> response = new GridResponseDTO<BaseCodeDTO>();
            try
            {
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

                int? pageSize = data["rows"].ToObject<int?>(); ;
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                pageSize = loadAll ? null : pageSize;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string typeNo = data["typeNo"] == null ? "" : data["typeNo"].ToObject<string>();
                int count = 0;
                // count comes back from ComAS through the out parameter; when loadAll is on it is
                // replaced by the list length.
                List<BaseCodeDTO> baseCodeDTOs = ComAS.QueryBaseCodes(query, typeNo, page, pageSize, out count);
                if (loadAll)
                {
                    count = baseCodeDTOs.Count;
                }

                if (baseCodeDTOs != null && baseCodeDTOs.Count > 0)
                {
                    response.rows.AddRange(baseCodeDTOs);
                }


                // total is set from count, not from the number of rows appended.
                response.total = count;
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
        /// 查询基础代码(模糊查询支持编码和名称)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
         [HttpPost]
        public QueryListResponseDTO<BaseCodeDTO> MQueryBaseCodes([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            // Uses the same keys, validation and ComAS.QueryBaseCodes call as QueryBaseCodes, but
            // answers with a flat list response.
            QueryListResponseDTO<BaseCodeDTO> response = new QueryListResponseDTO<BaseCodeDTO>();
            try
            {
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

                int? pageSize = data["rows"].ToObject<int?>(); ;
                int? page = data["page"].ToObject<int?>();
                // loadAll clears page and page size exactly as in QueryBaseCodes.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                pageSize = loadAll ? null : pageSize;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string typeNo = data["typeNo"] == null ? "" : data["typeNo"].ToObject<string>();
                int count = 0;
                List<BaseCodeDTO> baseCodeDTOs = ComAS.QueryBaseCodes(query, typeNo, page, pageSize, out count);
                if (loadAll)
                {
                    count = baseCodeDTOs.Count;
                }

                if (baseCodeDTOs != null && baseCodeDTOs.Count > 0)
                {
                    // Results go into response.data rather than a rows collection, and
                    // response.data is used as an existing list.
                    response.data.AddRange(baseCodeDTOs);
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
    }
}
