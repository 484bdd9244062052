/*
 * Serves HTTP POST endpoints and base-class hooks for sheet records whose sheet_type is "TO", on
 * top of a generic business controller that is handed a TOAppService at construction. The
 * overridden hooks add filters to the base query, map sort names to order keys, fill price data
 * for item numbers and add query-range and try-stock values to the settings object. The lookup
 * endpoints check that the required JSON fields are present and pass filters and paging to an
 * application service. Unless the user logged in by area, they keep only results tied to the
 * current branch number, then wrap them in a grid or single-item response. These lookups catch
 * exceptions and return success false with the exception message instead of throwing.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// 调仓单控制器。
    /// </summary>
    public class TOController : BaseBusinessController<TOMasterDTO, TODetailDTO,TOOrderDTO,TOItemDTO,BaseBarcodeQtyDTO,
        t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 调仓单控制器构造方法。
        /// </summary>
        public TOController() : base(new TOAppService())
        {

        }

        /// <summary>
        /// 调仓单应用服务。
        /// </summary>
        protected TOAppService TOAS
        {
            get
            {
                // The constructor hands a TOAppService to the base class, so this cast relies on
                // BaseAS still holding that instance; any other type there would make the cast
                // throw InvalidCastException.
                return (TOAppService)this.BaseAS;
            }
        }

        /// <summary>
        /// Builds one bare TODetailDTO per item number, with only item_no set, and lets the service
        /// fill in the price fields. Input order and duplicates are kept: ["A","A","B"] yields
        /// three DTOs in that order. An empty itemNos list gives an empty list to the service and
        /// back.
        /// </summary>
        protected override List<TODetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<TODetailDTO> retDTO = new List<TODetailDTO>();
            itemNos.ForEach(p =>
            {
                retDTO.Add(new TODetailDTO
                {
                    item_no = p
                });
            });

            // The same retDTO list is returned after this call, so callers get whatever the
            // service writes into these DTOs or into the list.
            this.TOAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);

            return retDTO;
        }

        /// <summary>
        /// Starts from the base class's filter list and appends this controller's conditions to it.
        /// The returned list is the one the base produced, with the new expressions at its end.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            List<Expression<Func<t_im_sheet_master, bool>>> wheres = base.CreateWhereExpression(data);

            // Added on every query, whatever the request body holds.
            wheres.Add(m => m.sheet_type == "TO");

            if (data["branchNo"] != null)
            {
                // The lambda captures this local, so the expression compares d_branch_no with the
                // value read here. An absent or empty branchNo adds no branch filter.
                var branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    wheres.Add(m => m.d_branch_no == branchNo);
                }
            }

            if (data["orderStatus"] != null)
            {
                // Upper-cased so that "all", "All" and "ALL" all skip the status filter. Any other
                // value, for example "an", becomes "AN" and is compared with the stored status.
                var orderStatus = data["orderStatus"].ToObject<string>().ToUpper();
                if (orderStatus != "ALL")
                {
                    // Both sides are trimmed so that a padded stored value such as "AN  " still
                    // equals "AN".
                    wheres.Add(t => t.order_status.Trim() == orderStatus.Trim());
                }
            }

            return wheres;
        }

        /// <summary>
        /// Maps a client sort field name to a key selector on TOOrderDTO. asc is true only when
        /// order is exactly "asc" (case-sensitive), so "ASC", "desc" or a missing order all give
        /// false. For example, sort "oper_date" with order "desc" returns e =&gt; e.oper_date with
        /// asc false. An empty or unknown sort name returns null.
        /// </summary>
        protected override Expression<Func<TOOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            var expr = (Expression<Func<TOOrderDTO, object>>)null;
            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // asc is an out parameter, so it is assigned before any branch can return, even when
            // no sort expression is chosen.
            asc = order == "asc";
            if (EVMETOR.Common.StrHelper.StrIsNoEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        // The selectors return object, so value-typed fields such as a numeric
                        // sheet_amt are boxed to fit the common signature.
                        expr = e => e.sheet_no;
                        break;

                    case "approved":
                        expr = e => e.approved;
                        break;

                    case "branch_name":
                        expr = e => e.branch_name;
                        break;


                    case "d_branch_name":
                        expr = e => e.d_branch_name;
                        break;

                    case "oper_date":
                        expr = e => e.oper_date;
                        break;

                    case "sheet_amt":
                        expr = e => e.sheet_amt;
                        break;

                    case "create_operid":
                        expr = e => e.create_operid;
                        break;

                    case "create_opername":
                        expr = e => e.create_opername;
                        break;

                    // Names outside the cases above leave expr null, and the method returns null.
                    default:
                        break;
                }
            }

            return expr;
        }

        /// <summary>
        /// Looks up the try stock for the current branch, trade type, area login and operator
        /// first, then lets the base class fill the setting, then adds three more properties. The
        /// values of tryStock.id and tryStock.name are read directly, so the service must return an
        /// object here.
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            //获取营业机构尝鲜库
            var tryStock = TOAS.GetCurrentTryStock(CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, CurrentOperId);

            base.BuildSubOrderSystemSetting(setting);

            //设置单据报表
            setting.Add(new JProperty("queryDayRange", TOAS.QueryDayRange));
            // JObject.Add throws ArgumentException when a property name already exists, so these
            // three names must not already be added by the base setting builder.
            setting.Add(new JProperty("currentTryStockNo", tryStock.id));
            setting.Add(new JProperty("currentTryStockName", tryStock.name));
        }

        /// <summary>
        /// 导出详情。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // Supplies "TOGrid" as the grid flag only when the caller sent none. A caller-supplied
            // gridFlag is passed to the base export unchanged.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "TOGrid");
            }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// 查询单号列表。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody] JObject data)
        {
            // Returns a page of sheet numbers visible to the current login, optionally narrowed by
            // a substring query. The checks below only test that each key is present, and the
            // first missing key decides the error message.
            GridResponseDTO<object> response = new GridResponseDTO<object>();
            try
            {
                //解析json对象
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

                if (data["sheetType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "sheetType");
                    return response;
                }

                // These are nullable, so an explicit JSON null passes the presence check above and
                // reaches the service as null.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Hyphens are removed before matching, so a query of "AB-12-3" is matched against
                // sheet_no as the substring "AB123".
                query = query.Replace("-", "");

                string sheetType = "";
                if (data["sheetType"] != null)
                {
                    sheetType = data["sheetType"].ToObject<string>();
                }

                List<Expression<Func<t_im_sheet_master, bool>>> wheres = new List<Expression<Func<t_im_sheet_master, bool>>>();
                // Area logins use the base class's grant filter. Other logins match by prefix:
                // with CurrentBranchNo "0001", branch_no values "0001" and "000102" qualify and
                // "000201" does not.
                if (IsAreaLogin)
                {
                    wheres.Add(CreateGrantBranchForVoucher());
                }
                else
                {
                    wheres.Add(t => t.branch_no.StartsWith(this.CurrentBranchNo));
                }
                // An empty query adds no sheet_no condition, so every sheet in the branch scope is
                // paged through.
                if (!string.IsNullOrEmpty(query))
                {
                    wheres.Add(t => t.sheet_no.Contains(query));
                }

                int total;
                // total comes back through the out parameter and is reported even when the row
                // list is null or empty.
                var rowsKList = this.TOAS.QuerySheetNoList("TY", this.CurrentBranchTradeType, wheres, page, rows, out total);

                if (rowsKList != null && rowsKList.Count > 0)
                {
                    response.rows.AddRange(rowsKList);
                }
                response.total = total;

                return response;
            }
            catch (Exception ex)
            {
                // Any exception from parsing or the service becomes a failed response carrying
                // only the exception message.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 查询仓库组。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            // Lists branches through TYAppService. rows, page, tradeType, filterTradeType and
            // clsNo must be present; query, loadAll and paramType are optional and default to
            // empty or false.
            GridResponseDTO<BranchDTO> response = new GridResponseDTO<BranchDTO>();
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

                if (data["tradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "tradeType");
                    return response;
                }

                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "tradeType");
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
                // With loadAll true, the page and rows values sent by the caller are replaced by
                // null before the service call.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var paramType = data["paramType"] == null ? "" : data["paramType"].ToObject<string>();


                int total = 0;
                List<BranchDTO> branches = new List<BranchDTO>();
                var tyAs = new TYAppService();
                // A new TYAppService is created on each call; the current operator, area login and
                // area number are passed along with the request filters.
                branches = tyAs.GetFromBranches(clsNo, tradeType, filterTradeType, query, page, rows, out total, this.CurrentOperId, this.IsAreaLogin, this.CurrentAreaNo, paramType);
                // The branch filter applies only when paramType is empty and the login is not by
                // area. It keeps ids whose first four characters equal CurrentBranchNo: "0001"
                // keeps "000103" and drops "000203".
                if (string.IsNullOrEmpty(paramType) && !this.IsAreaLogin)
                {
                    branches = branches.Where(t => t.id.Substring(0, 4) == CurrentBranchNo).ToList();
                }
                // In load-all mode total is reset to the count left after the branch filter. In
                // paged mode total stays the count the service returned, from before that filter.
                if (loadAll)
                {
                    //重新赋值
                    total = branches.Count;
                }
                if (branches != null && branches.Count > 0)
                {
                    response.rows.AddRange(branches);
                }
                response.total = total;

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
        /// 根据编码仓库列表。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            // Looks up branches by code with TYAppService, and reports a single match in data. The
            // id, tradeType, filterTradeType and clsNo keys must be present.
            QueryOneResponseDTO<BranchDTO> response = new QueryOneResponseDTO<BranchDTO>();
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

                string id = data["id"].ToObject<string>();
                // An id made only of spaces, such as "  ", is rejected here with a prompt to enter
                // a branch code.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    response.success = false;
                    response.message ="请输入仓库编码！";
                    return response;
                }

                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var tyAs = new TYAppService();
                var branches = tyAs.GetFromBranchById(id, tradeType, filterTradeType, clsNo, CurrentOperId, this.IsAreaLogin, this.CurrentAreaNo);
                if (!this.IsAreaLogin)
                {
                    // Unlike QueryBranches, this first-four-characters filter does not depend on
                    // paramType; it applies to every login that is not by area.
                    branches = branches.Where(t => t.id.Substring(0, 4) == CurrentBranchNo).ToList();
                }
                if (branches != null && branches.Count > 0)
                {
                    // Several matches leave data null and put the number in count. For example,
                    // two hits give count 2 with no data, which lets the caller tell an ambiguous
                    // code from a single match.
                    if (branches.Count > 1)
                    {
                        response.data = null;
                        response.count = branches.Count;
                    }
                    else
                    {
                        response.data = branches[0];
                        response.count = branches.Count;
                    }
                }
                else
                {
                    // No match sets count 0 and a not-found message that names the id. success is
                    // not set here, so it keeps the value the response was created with.
                    response.data = null;
                    response.count = 0;
                    response.message = $"仓库【{id}】不存在！";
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
        /// 查询配送中心仓库组。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryDBranches([FromBody] JObject data)
        {
            // Lists branches through CommonAppService, scoped to the current branch and its trade
            // type. It requires the same keys as QueryBranches and applies the same load-all
            // handling.
            GridResponseDTO<BranchDTO> response = new GridResponseDTO<BranchDTO>();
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

                if (data["tradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "tradeType");
                    return response;
                }

                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "tradeType");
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
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();


                int total = 0;
                CommonAppService cas = new CommonAppService();

                // The current login's trade type is passed as the branch type, separately from the
                // tradeType and filterTradeType given in the request.
                string type = CurrentBranchTradeType;
                // The trailing "0", "0" and "" arguments are passed as fixed values on every call.
                var branches = cas.QueryBranches(CurrentBranchNo, type, this.IsAreaLogin, this.CurrentAreaNo, clsNo, tradeType, filterTradeType, query, page, rows, out total, CurrentOperId, "0", "0", "");

                if (!this.IsAreaLogin)
                {
                    // Here the whole CurrentBranchNo is matched as a prefix rather than just the
                    // first four characters: "0001" keeps "0001" and "000105".
                    branches = branches.Where(t => t.id.StartsWith(this.CurrentBranchNo)).ToList();
                }

                // As in QueryBranches, load-all mode reports the filtered count, while paged mode
                // reports the service's total.
                if (loadAll)
                {
                    //重新赋值
                    total = branches.Count;
                }
                if (branches != null && branches.Count > 0)
                {
                    response.rows.AddRange(branches);
                }
                response.total = total;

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
        /// 根据编码查询配送中心仓库列表。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryDBranchById([FromBody] JObject data)
        {
            // Looks up a branch by code through CommonAppService, scoped like QueryDBranches. The
            // one-match, many-match and no-match results are handled the same way as in
            // QueryBranchById.
            QueryOneResponseDTO<BranchDTO> response = new QueryOneResponseDTO<BranchDTO>();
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

                string id = data["id"].ToObject<string>();
                // A code that is empty or made only of whitespace is rejected before any service
                // call.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    response.success = false;
                    response.message = "请输入仓库编码！";
                    return response;
                }

                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                CommonAppService cas = new CommonAppService();

                string type = CurrentBranchTradeType;
                // The fixed "0", "0" and "" arguments match those used in QueryDBranches.
                var branches = cas.QueryBranchById(id, type, tradeType, filterTradeType, clsNo, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, CurrentOperId, "0", "0", "");

                if (!this.IsAreaLogin)
                {
                    // Logins that are not by area keep only ids that start with the full current
                    // branch number, as in QueryDBranches.
                    branches = branches.Where(t => t.id.StartsWith(this.CurrentBranchNo)).ToList();
                }

                if (branches != null && branches.Count > 0)
                {
                    // count carries the number of matches whenever there are any, but data is
                    // filled only when exactly one remains after filtering.
                    if (branches.Count > 1)
                    {
                        response.data = null;
                        response.count = branches.Count;
                    }
                    else
                    {
                        response.data = branches[0];
                        response.count = branches.Count;
                    }
                }
                else
                {
                    response.data = null;
                    response.count = 0;
                    response.message = $"仓库【{id}】不存在！";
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
