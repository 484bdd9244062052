/*
 * Serves the web API endpoints for payin (进款) sheets: lookups and pickers for branches and
 * cashiers, loading detail rows for a chosen supplier, and overrides of the base sheet
 * controller's hooks for list filtering, sorting and front-end settings. Each endpoint reads its
 * arguments from a posted JObject and checks required keys first. A missing key returns a failed
 * response naming that key, and any exception is caught and put into the message, so callers read
 * success and message rather than catching errors. Branch lookups go through a CommonAppService
 * field, and sheet-specific queries go through the JKAppService handed to the base constructor.
 */
using EVMETOR.ESHOP5.Application.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Rtm;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 进款(供应商退货)单WebApi
    /// </summary>
    public class JKController : BaseSheetController<JKMasterDTO, JKDetailDTO, JKOrderDTO, t_rm_payin_master, t_rm_payin_detail>
    {
        /// <summary>
        /// Lookup service used only by the two branch endpoints; it is created once per controller
        /// instance in the constructor.
        /// </summary>
        private CommonAppService ComAS;

        /// <summary>
        /// The JKAppService passed here is what the base keeps as BaseAS, and the JKAS property
        /// depends on that.
        /// </summary>
        public JKController()
            : base(new JKAppService())
        {
            ComAS = new CommonAppService();
        }

        /// <summary>
        /// Casts the base service back to JKAppService; with the `as` operator the result is null
        /// if BaseAS holds any other type.
        /// </summary>
        protected JKAppService JKAS
        {
            get
            {
                return BaseAS as JKAppService;
            }
        }

        /// <summary>
        /// 按仓库编码精确查询
        /// </summary>
        /// <returns>仓库信息</returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            QueryOneResponseDTO<BranchDTO> result = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                // Required keys are checked one at a time, and the first missing key ends the call
                // with a failure that names it; the checks test only whether the key is present.
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }
                if (data["tradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "tradeType");
                    return result;
                }
                if (data["filterTradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "filterTradeType");
                    return result;
                }
                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }
                // Trim is used only for the emptiness test, so the untrimmed id is what goes to
                // the query; for example " 01" is searched as " 01".
                string id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入仓库编码！", id);
                    return result;
                }
                // The code "ALL" skips the lookup and returns the same synthetic all-branches
                // entry that QueryBranches puts at the top of its list, so a picker can resolve
                // that row by id.
                if (id == "ALL")
                {
                    result.data = new BranchDTO()
                    {
                        id = "ALL",
                        name = "所有分店",
                        man = "",
                        tel ="",
                        apply_branch_no = "",
                        apply_branch_name = "",
                    };
                    result.count = 1;
                    return result;
                }
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                string currBranchTradeType = CurrentBranchTradeType;//是否开人员、仓库级别权限控制门店范围的控制参数
                // Scoping by the current branch, area login, area number and operator is done
                // inside the service; the trailing "0", "0" and "" are fixed literals that both
                // branch endpoints pass.
                List<BranchDTO> items = ComAS.QueryBranchById(id, currBranchTradeType, tradeType, filterTradeType,
                    clsNo, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, CurrentOperId,"0","0","");//是否开人员、仓库级别权限控制门店范围的控制
                // Three outcomes are encoded in data and count. One match fills data. Several
                // matches leave data null but report the count, so the caller can tell an
                // ambiguous id from an unknown one. No match gives count 0 and a not-found
                // message; for example, 3 matches give data null, count 3 and no message.
                if (items != null && items.Count > 0)
                {
                    if (items.Count > 1)
                    {
                        result.data = null;
                        result.count = items.Count;
                    }
                    else
                    {
                        result.data = items[0];
                        result.count = items.Count;
                    }
                }
                else
                {
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("仓库【{0}】不存在！", id);
                }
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
        /// 分页检索仓库集合
        /// </summary>
        /// <param name="data">分页信息</param>
        /// <returns>仓库集合</returns>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            GridResponseDTO<BranchDTO> result = new GridResponseDTO<BranchDTO>();
            try
            {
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
                if (data["tradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "tradeType");
                    return result;
                }
                if (data["filterTradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "tradeType");
                    return result;
                }
                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }
                // rows and page are nullable, and setting both to null when loadAll is true is how
                // the service is asked for an unpaged result.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                // Filled through the service's out parameter with the number of matching branches.
                int total = 0;

                string currBranchTradeType = CurrentBranchTradeType;//是否开人员、仓库级别权限控制门店范围的控制参数

                List<BranchDTO> items = ComAS.QueryBranches(CurrentBranchNo, currBranchTradeType, IsAreaLogin,
                     CurrentAreaNo, clsNo, tradeType, filterTradeType, query, page, rows, out total, CurrentOperId, "0", "0", "");//是否开人员、仓库级别权限控制门店范围的控制

                // When everything is loaded, the total reported is simply the number of items
                // returned.
                if (loadAll)
                {
                    total = items.Count;
                }
                if (items != null && items.Count > 0)
                {
                    result.rows.AddRange(items);
                }
                // The synthetic ALL row is inserted at index 0 on every page, even when nothing
                // matches, and total is raised by one to count it. For example, 25 matching
                // branches give total 26, and an empty result gives a single ALL row with total 1.
                result.rows.Insert(0, new BranchDTO { id = "ALL", name = "所有分店", man = "", tel = "", apply_branch_no = "", apply_branch_name = "" });//对全部分店进行统一查询
                result.total = total + 1;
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
        /// 创建主表查询表达式
        /// </summary>
        /// <param name="data">参数</param>
        /// <returns>查询表达式</returns>
        protected override List<Expression<Func<t_rm_payin_master, bool>>> CreateWhereExpression(Newtonsoft.Json.Linq.JObject data)
        {
            // Starts from the base class's filter list and appends further conditions for
            // approval, branch, amount and the operator's branch scope.
            var filters = base.CreateWhereExpression(data);
            //是否审核处理
            bool approved;
            // Approval filtering applies only when the value parses as a bool. "true" keeps sheets
            // whose approve_flag is "1", "false" keeps those whose flag is not "1", and any other
            // text adds no approval filter.
            if (bool.TryParse(data["approved"].ToString(), out approved))
            {
                if (approved == true)
                {
                    filters.Add(m => m.approve_flag == "1");
                }
                else
                {
                    filters.Add(m => m.approve_flag != "1");
                }
            }
            // When getBranchesById returns true for the current branch, the branch number sent by
            // the client is replaced with the current branch. A branch number that is empty after
            // that step adds no filter.
            if (data["branchNo"] != null)
            {
                string branchNo = data["branchNo"].ToObject<string>();
                bool CurrentBranch = JKAS.getBranchesById(CurrentBranchNo);//是否开人员、仓库级别权限控制门店范围的控制
                if (CurrentBranch)
                {
                    branchNo = CurrentBranchNo;
                }
                if (!string.IsNullOrEmpty(branchNo))
                {
                    filters.Add(m => m.branch_no == branchNo);
                }
            }
            // Only a parsable positive amount filters, keeping sheets whose sheet_amt is strictly
            // greater. For example, "100" keeps 100.01 but not 100, while "0", "-5" or "abc" add
            // nothing.
            if (data["sheetAmt"] != null)
            {
                string sheetAmt = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtNumberic = default(decimal);
                if (decimal.TryParse(sheetAmt, out sheetAmtNumberic))
                {
                    if (sheetAmtNumberic > 0)
                    {
                        filters.Add(e => e.sheet_amt != null && e.sheet_amt > sheetAmtNumberic);
                    }
                }
            }

            // Branch scoping is skipped only for operator id "1001"; every other operator gets
            // exactly one of the four scope filters below.
            if (CurrentOperId != "1001")//admin不控制
            {
                // lstBranch collects branches with trade_type "1", limited to the current branch
                // when its own trade type is "1", plus their direct children found through
                // branch_header. Only one level of children is added; for example, 0100 with
                // children 0101 and 0102 gives [0100, 0101, 0102].
                var t_bd_branch_info = new EvmetorRepository().t_bd_branch_info;
                var baseQuery = t_bd_branch_info.Where(a => a.trade_type == "1");
                if (CurrentBranchTradeType == "1")
                {
                    baseQuery = baseQuery.Where(a => a.branch_no == CurrentBranchNo);
                }
                List<string> lstBranch = new List<string>();
                if (baseQuery.Any())
                {
                    lstBranch = baseQuery.ToList().ConvertAll(a => a.branch_no);
                    var lstTri = t_bd_branch_info.Where(a => lstBranch.Contains(a.branch_header));  //根据上一级机构号取下级
                    if (lstTri.Any())
                    {
                        lstBranch.AddRange(lstTri.ToList().ConvertAll(s => s.branch_no).ToArray());
                    }
                }
                // The branches are tested in order, and the first match wins: area login, then
                // branch "0000", then a current trade type of "1", then the fallback. Under area
                // login, the first four characters of a sheet's branch must be in the operator's
                // granted list, and its full branch number must not be in lstBranch.
                if (IsAreaLogin)  //允许配送区域登录
                {
                    IOperGrantService service = new OperGrantService();
                    var grantBra = service.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    List<string> grantBraList = grantBra.GrantBranchNoList();
                    filters.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                    filters.Add(e => !lstBranch.Contains(e.branch_no));
                }
                else if (CurrentBranchNo == "0000")  //登录门店为总公司
                {
                    // Keeps every sheet whose branch is not one of the collected trade_type "1"
                    // branches or their children.
                    filters.Add(e => !lstBranch.Contains(e.branch_no));
                }
                else if (CurrentBranchTradeType == "1")   //登录门店为配送中心
                {
                    // Keeps only sheets that belong to the current branch or to its direct
                    // children, since lstBranch was narrowed to the current branch above.
                    filters.Add(e => lstBranch.Contains(e.branch_no));
                }
                else
                {
                    // A sheet is visible if the first four characters of branch_flag equal the
                    // current branch. It is also visible if it is approved, its branch_no starts
                    // with the current branch, and sheet_no characters at indices 2 to 5 differ
                    // from the current branch.
                    filters.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo || (m.sheet_no.Substring(2, 4) != CurrentBranchNo && m.branch_no.Substring(0, 4) == CurrentBranchNo && m.approve_flag == "1"));
                }
            }

            return filters;
        }

        /// <summary>
        /// 创建子表排序表达式
        /// </summary>
        /// <param name="data">参数</param>
        /// <param name="asc">升序或降序标记</param>
        /// <returns>排序表达式</returns>
        protected override Expression<Func<JKOrderDTO, object>> CreateOrderByExpression(Newtonsoft.Json.Linq.JObject data, out bool asc)
        {
            // An empty or unrecognised sort key leaves this null, so no ordering expression is
            // returned.
            Expression<Func<JKOrderDTO, object>> order = null;
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string dir = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact text "asc" gives ascending order; "ASC", an empty value or anything
            // else gives descending.
            asc = (dir == "asc") ? true : false;
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        order = e => e.sheet_no;
                        break;
                    case "approved":
                        // Non-string keys are wrapped in a one-member anonymous type so the lambda
                        // returns an object without converting a value type to object, a
                        // conversion some LINQ providers cannot translate.
                        order = e => new { approved = e.approved };
                        break;
                    case "oper_name":
                        order = e => e.oper_name;
                        break;
                    case "oper_date":
                        order = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        order = e => new { amt = e.sheet_amt };
                        break;
                }
            }
            return order;
        }

        [HttpPost]
        public GridResponseDTO<JKDetailDTO> GetDPDTOBySelectedSupcustNo([FromBody] JObject obj)
        {
            GridResponseDTO<JKDetailDTO> result = new GridResponseDTO<JKDetailDTO>();
            try
            {
                if (obj == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "obj");
                    return result;
                }
                if (obj["supcustNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "supcustNo");
                    return result;
                }
                if (obj["branchNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "branchNo");
                    return result;
                }
                string supcustNo = obj["supcustNo"] != null ? obj["supcustNo"].ToObject<string>() : "";
                string brachNo =  obj["branchNo"] != null ? obj["branchNo"].ToObject<string>() : "";
                string errmsg = string.Empty;
                // The service reports problems through errmsg rather than by throwing. Rows it
                // returns are still added when errmsg is set, so a response can carry rows
                // together with a failure, and success depends only on whether errmsg is empty.
                List<JKDetailDTO> list = JKAS.GetDPDTOBySelectedSupcustNo(supcustNo, brachNo, out errmsg);
                result.rows.AddRange(list);
                result.total = list.Count;
                if (!string.IsNullOrEmpty(errmsg))
                {
                    result.success = false;
                }
                else
                {
                    result.success = true;
                }
                result.message = errmsg;
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }


        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // Sheet-specific settings are added after the base ones. JObject.Add throws when a
            // property name already exists, so none of these keys may repeat one the base has
            // added.
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove)); //审核后打印参数
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave)); //保存后提示审核参数
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum)); //允许超本部库存保存参数
            setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));//收货仓库打印
            setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));
            // The alert thresholds and the follow-up mode come from the typed JKAS property, while
            // the settings above are read from the base's _sheetAS field.
            setting.Add(new JProperty("jkUpAlert", JKAS.JKUpAlert));  //上浮警示参数
            setting.Add(new JProperty("jkDownAlert", JKAS.JKDownAlert));//下浮警示参数
            setting.Add(new JProperty("jkDownAmt", JKAS.JKDownAmt)); //进款下浮警示金额
            setting.Add(new JProperty("jkUpAmt", JKAS.JKUpAmt));//进款上浮警示金额
            setting.Add(new JProperty("jkAmtFs", JKAS.JKAmtFs)); //超下浮警示金额后方式
        }

        /// <summary>
        /// 按收银员编码精确查询
        /// </summary>
        /// <returns>收银员信息</returns>
        [HttpPost]
        public QueryOneResponseDTO<CashierDTO> QueryCashierById([FromBody]JObject data)
        {
            QueryOneResponseDTO<CashierDTO> result = new QueryOneResponseDTO<CashierDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }
                // Only id and branch_no are required; status is read below without a presence
                // check.
                if (data["branch_no"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "branch_no");
                    return result;
                }
                string id = data["id"].ToObject<string>();//收银员编码
                string branch_no = data["branch_no"].ToObject<string>();//门店编码
                string status = data["status"].ToObject<string>();//收银员状态
                // As with branches, only the trimmed text is tested for emptiness, and the
                // untrimmed id and branch_no are passed to the service.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入收银员编码！", id);
                    return result;
                }
                if (string.IsNullOrEmpty(branch_no.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入门店！", id);
                    return result;
                }


                List<CashierDTO> items = new List<CashierDTO>();
                // An empty status selects the overload without a status argument, and a non-empty
                // one is passed through as a filter.
                if (!string.IsNullOrEmpty(status))
                {
                    items = JKAS.QueryCashierById(id, branch_no, status);
                }
                else
                {
                    items = JKAS.QueryCashierById(id, branch_no);
                }
                // Uses the same three outcomes as the branch lookup: one match fills data, several
                // report only the count, and none gives a message that covers both unknown and
                // disabled cashiers.
                if (items != null && items.Count > 0)
                {
                    if (items.Count > 1)
                    {
                        result.data = null;
                        result.count = items.Count;
                    }
                    else
                    {
                        result.data = items[0];
                        result.count = items.Count;
                    }
                }
                else
                {
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("收银员【{0}】不存在或已被禁用！", id);
                }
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
        /// 分页检索收银员
        /// </summary>
        /// <param name="data">分页信息</param>
        /// <returns>收银员</returns>
        [HttpPost]
        public GridResponseDTO<CashierDTO> QueryCashiers([FromBody]JObject data)
        {
            GridResponseDTO<CashierDTO> result = new GridResponseDTO<CashierDTO>();
            try
            {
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
                if (data["branch_no"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "branch_no");
                    return result;
                }
                // The branch is required here because every cashier query is scoped to one branch.
                string branch_no = data["branch_no"].ToObject<string>();//门店编码
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll works as in QueryBranches: it nulls page and rows to request the whole
                // list.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string status = data["status"] == null ? "" : data["status"].ToObject<string>();//收银员状态
                int total = 0;

                List<CashierDTO> items = new List<CashierDTO>();
                // The status filter is optional, and it picks between the two service overloads
                // just as in QueryCashierById.
                if (!string.IsNullOrEmpty(status))
                {
                    items = JKAS.QueryCashiers(query, branch_no, status, page, rows, out total);
                }
                else
                {
                    items = JKAS.QueryCashiers(query, branch_no, page, rows, out total);
                }

                // When everything is loaded, the total becomes the number of cashiers actually
                // returned.
                if (loadAll)
                {
                    total = items.Count;
                }
                if (items != null && items.Count > 0)
                {
                    result.rows.AddRange(items);
                }
                // Unlike the branch list, no synthetic row is added, so the total is reported
                // unchanged.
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
    }

}
