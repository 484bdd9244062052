/*
 * Serves salesman and cashier lookups and the tree data for item classes, brands, suppliers and
 * branch areas, as actions on a partial Web API controller. Each action takes a JSON object body,
 * checks the required keys and returns early with success false and a formatted message when one
 * is missing. It then reads the optional keys with defaults and calls ComAS, passing in
 * login-context values such as CurrentBranchNo, CurrentOperId and IsAreaLogin. The salesman
 * actions filter the returned rows by branch, and the tree actions wrap each row in a TreeNode.
 * Exceptions raised inside each body are caught and returned as success false with the exception
 * text.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net.Http;
using System.Web.Http;

using Newtonsoft.Json.Linq;
using Evmetor.Payments;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ISHOP4.WEBSERVICE;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    public partial class CommonController : BaseController
    {
        #region 营业员


        /// <summary>
        /// 按编码查询营业员
        /// </summary>
        /// <param name="data">
        /// { id:"编码",branch_no:"营业员归属门店",exceptAll:"是否过滤虚拟营业员" }
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<SaleManDTO> QuerySaleManById([FromBody]JObject data)
        {
            // The DTO is created before the try block so the catch handler can fill in the same
            // object and return it.
            var dto = new QueryOneResponseDTO<SaleManDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "data");
                    return dto;
                }
                // Only the presence of the key is checked here, and an empty or whitespace id is
                // rejected further down, after trimming.
                if (data["id"] == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "id");
                    return dto;
                }
                // 营业员编码
                var id = data["id"].ToObject<string>();
                // exceptAll is false when the key is absent, and a value that cannot convert to
                // bool throws into the catch block.
                var exceptAll = data["exceptAll"] != null && data["exceptAll"].ToObject<bool>();
                // Both branch filters are trimmed, and an empty string means that filter is
                // skipped.
                var branch_no = data["branch_no"] == null ? "" : data["branch_no"].ToObject<string>().Trim();
                var branch_no_with_all = data["branch_no_with_all"] == null ? "" : data["branch_no_with_all"].ToObject<string>().Trim();


                // 业务规则验证
                if (String.IsNullOrEmpty(id.Trim()))
                {
                    dto.success = false;
                    dto.message = String.Format("请输入营业员编码！", id);
                    return dto;
                }

                // The lookup can return more than one row for one code, so the branch filters
                // below narrow the list before the count decides the response.
                var items = ComAS.QuerySaleManById(id);

                // The filters run in sequence, each narrowing the previous result. For example,
                // branch_no "001" with branch_no_with_all "002" leaves nothing: rows for "001"
                // fail the second filter, and "ALL" rows fail the first.
                if (exceptAll)
                {
                    // Rows whose branch_no is "ALL" are dropped here, even if branch_no_with_all
                    // would otherwise have kept them, because this filter runs first.
                    items = items.Where(t => t.branch_no != "ALL").ToList();
                }

                if (!String.IsNullOrEmpty(branch_no))
                {
                    items = items.Where(t => t.branch_no.Equals(branch_no)).ToList();
                }

                if (!String.IsNullOrEmpty(branch_no_with_all))
                {
                    // Keeps rows of the given branch plus the rows marked "ALL".
                    items = items.Where(t => t.branch_no.Equals(branch_no_with_all) || t.branch_no.Equals("ALL")).ToList();
                }

                if (items != null && items.Count > 0)
                {
                    // When the code is ambiguous, data stays null but count reports the number of
                    // matches. Two rows give data null and count 2, with success untouched and no
                    // message, so the caller can tell ambiguity apart from the not-found case.
                    if (items.Count > 1)
                    {
                        dto.data = null;
                        dto.count = items.Count;
                    }
                    else
                    {
                        dto.data = items[0];
                        dto.count = items.Count;
                    }
                }
                else
                {
                    // The not-found case sets count 0 and a message but does not set success to
                    // false.
                    dto.data = null;
                    dto.count = 0;
                    dto.message = string.Format("营业员【{0}】不存在或已被禁用！", id);
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }

        /// <summary>
        /// Returns one page of salesmen plus a total. rows and page are required keys even when
        /// loadAll later discards them.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<SaleManDTO> QuerySaleMans([FromBody]JObject data)
        {
            var dto = new GridResponseDTO<SaleManDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "data");
                    return dto;
                }
                if (data["rows"] == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "rows");
                    return dto;
                }
                if (data["page"] == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "page");
                    return dto;
                }
                // 分页参数
                var _rows = data["rows"].ToObject<int?>();
                var _page = data["page"].ToObject<int?>();

                // loadAll clears both paging values so ComAS is asked for every row, and the total
                // is then recomputed from the filtered list.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    _rows = null;
                    _page = null;
                }
                // 营业员编码
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var status = data["status"] == null ? "" : data["status"].ToObject<string>();
                var exceptAll = data["exceptAll"] != null && data["exceptAll"].ToObject<bool>();
                var branch_no = data["branch_no"] == null ? "" : data["branch_no"].ToObject<string>().Trim();
                var branch_no_with_all = data["branch_no_with_all"] == null ? "" : data["branch_no_with_all"].ToObject<string>().Trim();
                var total = 0;

                List<SaleManDTO> items = new List<SaleManDTO>();

                // An empty status runs the query scoped by the current login's branch, trade type,
                // area and operator, while "all" uses the unscoped overload. Any other status
                // leaves items as the empty list, with total 0.
                if (status == null || String.IsNullOrEmpty(status))
                {
                    items = ComAS.QuerySaleMans(CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, CurrentOperId, query, _page, _rows, out total);
                }
                else if (status == "all")
                {
                    items = ComAS.QuerySaleMans(query, status, _page, _rows, out total);
                }

                // These filters work on the page already returned. With paging on, total still
                // counts the rows before filtering: rows 10 with a ComAS total of 25 and 3 rows
                // filtered out gives 7 rows but total 25.
                if (exceptAll)
                {
                    items = items.Where(t => t.branch_no != "ALL").ToList();
                }

                if (!String.IsNullOrEmpty(branch_no))
                {
                    items = items.Where(t => t.branch_no.Equals(branch_no)).ToList();
                }

                if (!String.IsNullOrEmpty(branch_no_with_all))
                {
                    items = items.Where(t => t.branch_no.Equals(branch_no_with_all) || t.branch_no.Equals("ALL")).ToList();
                }

                // Only with loadAll does total match the filtered row count, because the whole set
                // was fetched.
                if (loadAll)
                {
                    total = items.Count;
                }

                if (items != null && items.Count > 0)
                {
                    // Rows are appended to the list the DTO already holds, and total is set
                    // separately below.
                    dto.rows.AddRange(items);
                }

                dto.total = total;
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }

        /// <summary>
        /// Returns the full salesman list without paging, and a missing body is treated as an empty
        /// object rather than rejected.
        /// </summary>
        public QueryListResponseDTO<SaleManDTO> MQuerySaleMans([FromBody]JObject data)
        {
            var dto = new QueryListResponseDTO<SaleManDTO>();
            try
            {
                if (data == null)
                {
                    // Replacing a null body lets every optional key lookup below return null and
                    // fall back to its default.
                    data = new JObject();
                }

                // 营业员编码
                var query = string.Empty;
                var status = data["status"] == null ? "" : data["status"].ToObject<string>();
                var exceptAll = data["exceptAll"] != null && data["exceptAll"].ToObject<bool>();
                var branch_no = data["branch_no"] == null ? "" : data["branch_no"].ToObject<string>().Trim();
                var branch_no_with_all = data["branch_no_with_all"] == null ? "" : data["branch_no_with_all"].ToObject<string>().Trim();
                var total = 0;

                List<SaleManDTO> items = new List<SaleManDTO>();

                if (status == null || String.IsNullOrEmpty(status))
                {
                    // When the global user has Sale_flag set, the scoped query is given that
                    // user's Sale_id instead of an empty search string. The "all" branch below
                    // always queries with an empty string.
                    if (EVMETOR.ESHOP5.PublicComponent.GlobalContext.GUser.Sale_flag)
                    {
                        query = EVMETOR.ESHOP5.PublicComponent.GlobalContext.GUser.Sale_id;
                    }
                    // Passing null for page and rows asks for every row.
                    items = ComAS.QuerySaleMans(CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, CurrentOperId, query, null, null, out total);
                }
                else if (status == "all")
                {
                    items = ComAS.QuerySaleMans(query, status, null, null, out total);
                }

                // The same three filters as the other salesman actions run here, in the same
                // order.
                if (exceptAll)
                {
                    items = items.Where(t => t.branch_no != "ALL").ToList();
                }

                if (!String.IsNullOrEmpty(branch_no))
                {
                    items = items.Where(t => t.branch_no.Equals(branch_no)).ToList();
                }

                if (!String.IsNullOrEmpty(branch_no_with_all))
                {
                    items = items.Where(t => t.branch_no.Equals(branch_no_with_all) || t.branch_no.Equals("ALL")).ToList();
                }

                // Only the filtered list is returned, and the total from ComAS is not copied into
                // the response.
                dto.data.AddRange(items);
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }
        #endregion

        #region 收银员

        /// <summary>
        /// 按编码查询收银员
        /// </summary>
        /// <param name="data">
        /// { id:"编码",branch_no:"门店编码",status:"状态"}
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<CashierDTO> QueryCashierById([FromBody]JObject data)
        {
            // Looks up a cashier by code within one branch, and the branch is required as well as
            // the id.
            var dto = new QueryOneResponseDTO<CashierDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "data");
                    return dto;
                }
                if (data["id"] == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "id");
                    return dto;
                }
                if (data["branch_no"] == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "branch_no");
                    return dto;
                }
                // 收银员编码
                var id = data["id"].ToObject<string>();
                var branch_no = data["branch_no"].ToObject<string>();
                // An absent status becomes an empty string, which selects the overload that takes
                // no status.
                var status = data["status"] == null ? "" : data["status"].ToObject<string>();

                // 业务规则验证
                if (String.IsNullOrEmpty(id.Trim()))
                {
                    dto.success = false;
                    dto.message = String.Format("请输入收银员编码！", id);
                    return dto;
                }
                // Both id and branch_no are checked after trimming, but the untrimmed values are
                // the ones passed to ComAS.
                if (String.IsNullOrEmpty(branch_no.Trim()))
                {
                    dto.success = false;
                    dto.message = String.Format("请输入门店！", id);
                    return dto;
                }
                List<CashierDTO> items = new List<CashierDTO>();
                // A non-empty status is passed through as given, and only its presence picks the
                // overload.
                if (!String.IsNullOrEmpty(status))
                {
                    items = ComAS.QueryCashierById(id, branch_no, status);
                }
                else
                {
                    items = ComAS.QueryCashierById(id, branch_no);
                }

                // The count rules match the salesman lookup: two or more matches give data null
                // with the count, and none gives count 0 plus a message.
                if (items != null && items.Count > 0)
                {
                    if (items.Count > 1)
                    {
                        dto.data = null;
                        dto.count = items.Count;
                    }
                    else
                    {
                        dto.data = items[0];
                        dto.count = items.Count;
                    }
                }
                else
                {
                    dto.data = null;
                    dto.count = 0;
                    dto.message = string.Format("收银员【{0}】不存在或已被禁用！", id);
                }

                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }

        /// <summary>
        /// 分页查询收银员
        /// </summary>
        /// <param name="data">
        /// { query:"查询条件",rows:"单页条数",page:"页码",branch_no:"门店",status:"状态" }
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<CashierDTO> QueryCashiers([FromBody]JObject data)
        {
            // Pages through the cashiers of one branch. rows, page and branch_no are all required
            // keys.
            var dto = new GridResponseDTO<CashierDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "data");
                    return dto;
                }
                if (data["rows"] == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "rows");
                    return dto;
                }
                if (data["page"] == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "page");
                    return dto;
                }
                if (data["branch_no"] == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "branch_no");
                    return dto;
                }


                // branch_no is read as given, with no trim or empty check.
                var branch_no = data["branch_no"].ToObject<string>();


                // 分页参数
                var _rows = data["rows"].ToObject<int?>();
                var _page = data["page"].ToObject<int?>();

                // As with salesmen, loadAll turns off paging so ComAS returns the whole result.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    _rows = null;
                    _page = null;
                }

                // 查询条件
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var status = data["status"] == null ? "" : data["status"].ToObject<string>();
                //查询总数
                var total = 0;
                List<CashierDTO> items = new List<CashierDTO>();
                // An empty status calls the overload without a status argument.
                if (!String.IsNullOrEmpty(status))
                {
                    items = ComAS.QueryCashiers(query, branch_no, status, _page, _rows, out total);
                }
                else
                {
                    items = ComAS.QueryCashiers(query, branch_no, _page, _rows, out total);
                }
                // No filtering happens after the query, so with loadAll the row count and the
                // ComAS total should describe the same set.
                if (loadAll)
                {
                    total = items.Count;
                }
                if (items != null && items.Count > 0)
                {
                    dto.rows.AddRange(items);
                }
                dto.total = total;
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }
        #endregion

        #region 商品分类查询
        /// <summary>
        /// 查询门店可视的商品分类树
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public TreeResponseDTO<ItemClassDTO> LoadItemClasses([FromBody]JObject data)
        {
            // Loads the child item classes of one parent for the current operator as tree nodes.
            var dto = new TreeResponseDTO<ItemClassDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "data");
                    return dto;
                }
                if (data["pid"] == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "pid");
                    return dto;
                }
                // pid names the parent whose children are loaded, and it is echoed back in dto.pid
                // so the response identifies where the nodes belong.
                var pid = data["pid"].ToObject<string>();

                var items = ComAS.QueryItemClasses(pid, CurrentOperId);

                dto.pid = pid;
                if (items != null && items.Count > 0)
                {
                    // Each row becomes a node keyed by its id and name, with state "closed" and
                    // the DTO itself attached as the payload.
                    var nodeItems = items.Select(a => TreeNode<ItemClassDTO>.NewNode(a.id, a.name, "closed", a)).ToList();
                    dto.nodes.AddRange(nodeItems);
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }
        /// <summary>
        /// 查询门店可视的商品品牌树
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public TreeResponseDTO<ItemBrandDTO> LoadItemBrands([FromBody]JObject data)
        {
            // Same flow as the item class tree, but for item brands under the given parent.
            var dto = new TreeResponseDTO<ItemBrandDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "data");
                    return dto;
                }
                if (data["pid"] == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "pid");
                    return dto;
                }
                var pid = data["pid"].ToObject<string>();

                // The brand query is scoped by the current operator, as the class query is.
                var items = ComAS.QueryItemBrands(pid, CurrentOperId);

                dto.pid = pid;
                if (items != null && items.Count > 0)
                {
                    var nodeItems = items.Select(a => TreeNode<ItemBrandDTO>.NewNode(a.id, a.name, "closed", a)).ToList();
                    dto.nodes.AddRange(nodeItems);
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }
        #endregion

        #region 供应商

        /// <summary>
        /// 查询门店可视的商品供应商
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public TreeResponseDTO<ItemSupplyDTO> LoadItemSupplies([FromBody]JObject data)
        {
            // Builds a supplier tree that can hold two levels in one response: first-level nodes,
            // and optionally a second-level list under a supplier class.
            var dto = new TreeResponseDTO<ItemSupplyDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "data");
                    return dto;
                }

                // pid, supcustno and supcust_clsno are all optional, and each defaults to an empty
                // string when absent or empty.
                var pid = string.Empty;
                if (data["pid"] != null && data["pid"].ToObject<string>() != "")
                {
                    pid = data["pid"].ToObject<string>();
                }

                var supcustno = string.Empty;
                if (data["supcustno"] != null && !string.IsNullOrEmpty(data["supcustno"].ToObject<string>()))
                {
                    supcustno = data["supcustno"].ToObject<string>();
                }

                var supcust_clsno = string.Empty;
                if (data["supcust_clsno"] != null && !string.IsNullOrEmpty(data["supcust_clsno"].ToObject<string>()))
                {
                    supcust_clsno = data["supcust_clsno"].ToObject<string>();
                }

                // isLeague defaults to true. A string such as "false" converts to false, while
                // text that is not a boolean throws into the catch block.
                var isLeague = true;
                if (data["isLeague"] != null && !string.IsNullOrEmpty(data["isLeague"].ToObject<string>()))
                {
                    isLeague = data["isLeague"].ToObject<bool>();
                }

                // Gathers the login and global context values together with pid and supcust_clsno
                // under fixed keys. Dictionary.Add throws on a duplicate key, so each key is added
                // once.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("branch_no", CurrentBranchNo);
                dic.Add("IsBranchLeague", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.IsBranchLeague.ToString());
                dic.Add("BranchHeader", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.BranchHeader);
                dic.Add("TradeType", CurrentBranchTradeType);
                dic.Add("OperId", CurrentOperId);
                dic.Add("IsSupVisible", CurrentBranchSupVisible.ToString());
                dic.Add("Pid", pid);
                dic.Add("supcust_clsno", supcust_clsno);
                var items = new List<ItemSupplyDTO>();
                // ComAS returns the first-level suppliers and fills items through the out
                // parameter with the second-level rows.
                var first = ComAS.QueryItemSupplies(CurrentBranchNo, CurrentOperId, IsAreaLogin, supcustno, isLeague, dic, out items);

                dto.pid = pid;
                // Second-level nodes are only added when the first level has rows. An empty first
                // level with a non-empty items list yields a response with no nodes at all.
                if (first != null && first.Count > 0)
                {
                    var nodeItems = first.Select(a => TreeNode<ItemSupplyDTO>.NewNode(a.id, a.name, "closed", a)).ToList();
                    dto.nodes.AddRange(nodeItems);

                    if (items != null && items.Count > 0)
                    {
                        // secondPid records the supplier class the second-level nodes were loaded
                        // for.
                        dto.secondPid = supcust_clsno;
                        var secondNodeItems = items.Select(a => TreeNode<ItemSupplyDTO>.NewNode(a.id, a.name, "closed", a)).ToList();
                        dto.secondNodes.AddRange(secondNodeItems);
                    }
                }

                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }
        #endregion

        #region 区位机构

        /// <summary>
        /// 查询门店可视的区位机构（未到片区）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public TreeResponseDTO<BranchAreaDTO> QueryBranchAreasParents([FromBody]JObject data)
        {
            // Loads the branch-area nodes under a parent, scoped by whether the login is an area
            // login and by the current area.
            var dto = new TreeResponseDTO<BranchAreaDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "data");
                    return dto;
                }
                if (data["pid"] == null)
                {
                    dto.success = false;
                    dto.message = String.Format(Message.ArgNull, "pid");
                    return dto;
                }
                var pid = data["pid"].ToObject<string>();

                // The whole request body is handed to CreateQueryParamDic, so extra keys beyond
                // pid can shape the area query.
                var queryParamDic = this.CreateQueryParamDic(data);

                // The area number and the operator come from the login context rather than the
                // request.
                var items = ComAS.QueryBranchAreaParents(IsAreaLogin, CurrentAreaNo, queryParamDic, pid, CurrentOperId);

                dto.pid = pid;
                if (items != null && items.Count > 0)
                {
                    // Each area row becomes a node with state "closed", in the same way as the
                    // other trees.
                    var nodeItems = items.Select(a => TreeNode<BranchAreaDTO>.NewNode(a.id, a.name, "closed", a)).ToList();
                    dto.nodes.AddRange(nodeItems);
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }
        #endregion

    }
}
