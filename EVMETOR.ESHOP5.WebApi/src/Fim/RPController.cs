/*
 * Serves a Web API for one kind of master/detail sheet. It turns JSON request bodies into lists of
 * filter predicates and a sort key, and passes them to the RPAppService supplied to the base
 * controller. Before orders are listed, rows are narrowed by the caller's branch, area and login
 * context and by two system settings. Other endpoints look up detail rows for a chosen supcust and
 * look up branches by id or by page. The class also adds sheet-level settings to a JObject built
 * by the base class.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// Binds the base sheet controller to the DTO and entity types of this sheet. It overrides
    /// three protected hooks, CreateWhereExpression, CreateOrderByExpression and
    /// BuildSubOrderSystemSetting, and QueryOrders calls the first two directly.
    /// </summary>
    public class RPController : BaseSheetController<RPMasterDTO, RPDetailDTO, RPOrderDTO, t_fm_recpay_master, t_fm_recpay_detail>
    {
        private CommonAppService ComAS;
        /// <summary>
        /// Backs SysSettingSrv. The settings read through it are fetched again on every access and
        /// never cached in this class.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        /// <summary>
        /// The base receives a fresh RPAppService here, which is what lets the RPAS cast succeed
        /// later. Each controller instance also creates its own settings service and
        /// CommonAppService.
        /// </summary>
        public RPController()
            : base(new RPAppService())
        {
            _sysSetSrv = new SysSettingService();
            ComAS = new CommonAppService();
        }

        /// <summary>
        /// Casts the base service back to RPAppService so that the RPAS-specific methods can be
        /// called. The cast holds because the constructor passed that type to base.
        /// </summary>
        protected RPAppService RPAS
        {
            get
            {
                return (RPAppService)BaseAS;
            }
        }

        /// <summary>
        /// Validation, paging, filtering, sorting and the service call all run inside one try
        /// block. Any failure, including a thrown exception, is reported through success and
        /// message instead of an HTTP error.
        /// </summary>
        public override GridResponseDTO<RPOrderDTO> QueryOrders(JObject data)
        {
            GridResponseDTO<RPOrderDTO> res = new GridResponseDTO<RPOrderDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }
                // Only the key has to be present. An explicit JSON null passes this check, and
                // ToObject<int?> then yields null, just as loadAll does.
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "rows");
                    return res;
                }
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "page");
                    return res;
                }

                int? rows = data["rows"].ToObject<int?>();

                int? page = data["page"].ToObject<int?>();

                // When loadAll is true, both paging values are set to null before the service
                // call, so no page limit is handed to GetOrders.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                if (loadAll)
                {
                    rows = null;
                    page = null;
                }

                List<Expression<Func<t_fm_recpay_master, bool>>> whereExpression = this.CreateWhereExpression(data);
                bool asc;
                Expression<Func<RPOrderDTO, object>> order = this.CreateOrderByExpression(data, out asc);
                int total = 0;
                // The filters, paging, sort and the caller's branch and operator ids all go to the
                // service, which fills total through its out parameter.
                List<RPOrderDTO> lstOrders = this.RPAS.GetOrders(whereExpression, page, rows, order, asc, out total, CurrentBranchNo, CurrentOperId);

                // With loadAll the service's total is replaced by the number of rows returned. For
                // example, 37 rows give a total of 37.
                if (loadAll)
                {
                    total = lstOrders.Count;
                }

                // A null or empty list leaves rows empty, but total is still assigned below.
                if (lstOrders != null && lstOrders.Count > 0)
                {
                    res.rows.AddRange(lstOrders);
                }
                res.total = total;
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                // The exception text goes back to the client as the message.
                res.message = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// Starts from the base class's predicate list and appends one predicate for each optional
        /// request key that is present and usable. Unless the operator id is "1001", it then adds
        /// branch-scope and supcust-scope predicates.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_master, bool>>> CreateWhereExpression(JObject data)
        {
            List<Expression<Func<t_fm_recpay_master, bool>>> expressionList = base.CreateWhereExpression(data);
            //审核状态
            bool approved;
            // The value's text is parsed, so true, "True" and "false" all work. Any other text
            // adds no approval filter at all.
            if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out approved))
            {
                if (approved)
                {

                    // Approved means approve_flag is exactly "1". Any other value counts as not
                    // approved.
                    expressionList.Add(c => c.approve_flag == "1");

                }
                else
                {
                    expressionList.Add(c => c.approve_flag != "1");
                }
            }
            //供应商编码
            if (data["customerNo"] != null)
            {
                // An empty customerNo is ignored in the same way as a missing one.
                string customerNo = data["customerNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(customerNo))
                {
                    expressionList.Add(m => m.supcust_no == customerNo);
                }
            }
            //仓库
            if (data["branchNo"] != null)
            {
                string branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    // Sheets whose branch_flag is "ALL" match whichever branch is requested.
                    expressionList.Add(m => (m.branch_flag == branchNo || m.branch_flag == "ALL"));
                }
            }

            if (data["sheetAmt"] != null)
            {
                string sheetAmt = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = 0;

                // Text that cannot be parsed adds no amount filter. The comparison is strict:
                // "100" keeps 100.01 but drops 100 and null amounts.
                if (decimal.TryParse(sheetAmt, out sheetAmtm))
                {
                    expressionList.Add(e => e.sheet_amt != null && e.sheet_amt > sheetAmtm);
                }
            }

            // For operator "1001" no branch or supcust restriction is added. Only the request
            // filters above apply.
            if (CurrentOperId != "1001")
            {
                // The lambdas below capture lstChild. If no child branch is found, it stays empty,
                // and Contains then matches nothing.
                List<string> lstChild = new List<string>();
                EvmetorRepository siRepository = new EvmetorRepository();
                // The branch scope is chosen in a fixed order: the league flag first, then area
                // login with a non-blank area, then branch "0000", and finally the operator's own
                // branch. Only the first matching case applies.
                if (GlobalContext.Gvar.IsBranchLeague)
                {
                    #region  当前操作员是连锁加盟账号
                    IQueryable<string> queryChild = siRepository.t_bd_branch_info.Where(a => a.trade_type != "5"
                        && a.branch_header == CurrentBranchNo).Select(a => a.branch_no);

                    // Any() and ToList() each run the query, so the database is hit twice when
                    // child branches exist.
                    if (queryChild.Any())
                    {
                        lstChild = queryChild.ToList();
                    }
                    // Rows match a child branch headed by the current branch, or the current
                    // branch itself.
                    expressionList.Add(e => lstChild.Contains(e.branch_flag) || e.branch_flag == CurrentBranchNo);
                    #endregion
                }
                else if (IsAreaLogin && !string.IsNullOrEmpty(CurrentAreaNo.Trim()))
                {
                    #region 当前操作员是区域账号
                    // Child branches here are taken from the area classification (branch_clsno)
                    // rather than from branch_header.
                    IQueryable<string> queryChild = siRepository.t_bd_branch_info.Where(a => a.trade_type != "5"
                        && a.branch_clsno == (CurrentAreaNo.Trim())).Select(a => a.branch_no);

                    if (queryChild.Any())
                    {
                        lstChild = queryChild.ToList();
                    }
                    // Unlike the other scopes, the operator's own branch is not added, so only
                    // branches in the area match.
                    expressionList.Add(e => lstChild.Contains(e.branch_flag));//区域账号查询区域对应分店数据  
                    #endregion
                }
                else if (CurrentBranchNo == "0000")
                {
                    #region 当前操作员是总部账号
                    // Compared with the league case, trade_type "1" is also excluded from the
                    // children.
                    IQueryable<string> queryChild = siRepository.t_bd_branch_info.Where(a => a.trade_type != "5"
                        && a.trade_type != "1"
                        && a.branch_header == CurrentBranchNo).Select(a => a.branch_no);

                    if (queryChild.Any())
                    {
                        lstChild = queryChild.ToList();
                    }
                    expressionList.Add(e => lstChild.Contains(e.branch_flag) || e.branch_flag == CurrentBranchNo); 
                    #endregion
                }
                else
                {
                    //普通门店账户，按 仓库权限 查询
                    expressionList.Add(e => e.branch_flag == CurrentBranchNo);
                }

                // These two settings default to "0" and "3" when they are not configured. Only "0"
                // for the first takes the plain supcust branch below.
                var AppForLowerlevelValue = SysSettingSrv.GetSystemValByVarId("app_for_lowerlevel", "0");
                var AdmCustomerTypeValue = SysSettingSrv.GetSystemValByVarId("adm_customer_type", "3");

                ICustomerService customerService = new CustomerService();

                List<string> supcust_no_list = new List<string>();
                // The flag stays true. Case "3" passes it to GetSupcustInfo, and case "2" passes
                // false instead.
                bool shippingShortNoZb = true;
                // With app_for_lowerlevel "0", the supcust filter depends only on
                // adm_customer_type. "1" and unknown values add nothing, "3" calls GetSupcustInfo
                // with true, and "2" calls it with false.
                if (AppForLowerlevelValue == "0")
                {

                    switch (AdmCustomerTypeValue)
                    {
                        case "1":
                            break;
                        case "3":
                            supcust_no_list = customerService.GetSupcustInfo(CurrentBranchNo, shippingShortNoZb);
                            // The lambda captures the variable supcust_no_list, not the list it
                            // holds now. The code below never assigns it again once a predicate
                            // using it has been added in the same call.
                            expressionList.Add(e => supcust_no_list.Contains(e.supcust_no));
                            break;
                        case "2":
                            supcust_no_list = customerService.GetSupcustInfo(CurrentBranchNo, false);
                            expressionList.Add(e => supcust_no_list.Contains(e.supcust_no));
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // This path is taken for any other app_for_lowerlevel value. A non-empty
                    // lowerLevelBranchAreaNoList leads to the lower-level supcust filter at the
                    // end.
                    List<string> lowerLevelBranchAreaNoList = new List<string>();
                    if (!GlobalContext.Gvar.IsBranchLeague)
                    {

                        // Outside league mode, branch "0000" builds the lower-level list from
                        // branches headed by "0000", excluding trade_type "5" and "6". Every other
                        // branch falls back to the adm_customer_type switch.
                        if (CurrentBranchNo == "0000")
                        {
                            lowerLevelBranchAreaNoList = siRepository.t_bd_branch_info.Where(e => e.branch_header == "0000" && e.trade_type != "5" && e.trade_type != "6").Select(e => e.branch_no).Distinct().ToList<string>();
                        }
                        else if(AdmCustomerTypeValue != "1")
                        {
                            // This switch works the same way as the one above: "3" uses
                            // GetSupcustInfo with true, "2" with false, and other values add
                            // nothing.
                            switch (AdmCustomerTypeValue)
                            {
                                case "3":
                                    supcust_no_list = customerService.GetSupcustInfo(CurrentBranchNo, shippingShortNoZb);
                                    expressionList.Add(e => supcust_no_list.Contains(e.supcust_no));
                                    break;
                                case "2":
                                    supcust_no_list = customerService.GetSupcustInfo(CurrentBranchNo, false);
                                    expressionList.Add(e => supcust_no_list.Contains(e.supcust_no));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // In league mode, a current trade type of "1" lists the branches it heads
                        // plus "0000" and itself. Trade_type "5" and "6" are excluded, and
                        // Distinct removes duplicates.
                        if (CurrentBranchTradeType == "1")
                        {
                            lowerLevelBranchAreaNoList = siRepository.t_bd_branch_info.Where(e => (e.branch_header == CurrentBranchNo || e.branch_no == "0000" || e.branch_no == CurrentBranchNo) && e.trade_type != "5" && e.trade_type != "6").Select(e => e.branch_no).Distinct().ToList<string>();
                        }//端订货权限判断--输入参数供应商编码
                        else if (AdmCustomerTypeValue != "1")
                        {
                            switch (AdmCustomerTypeValue)
                            {
                                case "3":
                                    supcust_no_list = customerService.GetSupcustInfo(CurrentBranchNo, shippingShortNoZb);
                                    expressionList.Add(e => supcust_no_list.Contains(e.supcust_no));
                                    break;
                                case "2":
                                    supcust_no_list = customerService.GetSupcustInfo(CurrentBranchNo, false);
                                    expressionList.Add(e => supcust_no_list.Contains(e.supcust_no));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // The list is filled only on the "0000" path or the trade type "1" path, and
                    // neither of those adds a supcust predicate earlier. So at most one supcust
                    // predicate is added on this path.
                    if (lowerLevelBranchAreaNoList.Count() > 0)
                    {
                        supcust_no_list = new List<string>();
                        // GetLowerLevelSupcustInfo takes the collected branch numbers and returns
                        // the supcust numbers the rows are limited to.
                        supcust_no_list = customerService.GetLowerLevelSupcustInfo(lowerLevelBranchAreaNoList);
                        expressionList.Add(e => supcust_no_list.Contains(e.supcust_no));
                    }
                }
            }
            return expressionList;
        }

        /// <summary>
        /// Builds the sort key from the "sort" and "order" keys. asc is true only for the exact
        /// text "asc", so "ASC", "desc" or a missing key all give descending.
        /// </summary>
        protected override Expression<Func<RPOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<RPOrderDTO, object>> orderExpression = null;
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = (order == "asc");
            // Only the eight names below are recognised. An empty or unknown sort leaves the
            // expression null, and GetOrders receives null.
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderExpression = e => e.sheet_no;
                        break;
                    case "approved":
                        // Some keys are wrapped in a one-member anonymous object rather than
                        // returned as the bare field, so their key shape differs from the
                        // bare-field cases.
                        orderExpression = e => new { approved = e.approved };
                        break;
                    case "oper_name":
                        orderExpression = e => e.oper_name;
                        break;
                    case "sup_name":
                        orderExpression = e => e.sup_name;
                        break;
                    case "oper_date":
                        orderExpression = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        orderExpression = e => new { sheet_amt = e.sheet_amt };
                        break;
                    case "confirm_manName":
                        orderExpression = e => new { confirm_manName = e.confirm_manName };
                        break;
                    case "memo":
                        orderExpression = e => new { memo = e.memo };
                        break;
                    default:
                        break;
                }
            }
            return orderExpression;
        }

        //从选择的供应商中，获取到相关信息
        [HttpPost]
        public GridResponseDTO<RPDetailDTO> GetRPDTOBySelectedSupcustNo([FromBody] JObject obj)
        {
            GridResponseDTO<RPDetailDTO> res = new GridResponseDTO<RPDetailDTO>();
            try
            {
                if (obj == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "obj");
                    return res;
                }
                if (obj["supcustNo"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "supcustNo");
                    return res;
                }
                if (obj["branchNo"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "branchNo");
                    return res;
                }
                string supcust_no = obj["supcustNo"] != null ? obj["supcustNo"].ToObject<string>() : "";
                string branch_no = obj["branchNo"] != null ? obj["branchNo"].ToObject<string>() : "";

                string msg = string.Empty;
                // msg is passed by ref, and any text the service writes into it becomes the
                // response message.
                List<RPDetailDTO> lstRPDTO = RPAS.GetRPDTOBySelectedSupcustNo(supcust_no, branch_no, ref msg, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, GlobalContext.Gvar.IsBranchLeague, GlobalContext.Gvar.BranchHeader);
                res.rows.AddRange(lstRPDTO);
                res.total = lstRPDTO.Count;
                // Success depends only on whether msg is empty. Rows that were returned are still
                // sent when msg reports a problem.
                if (!string.IsNullOrEmpty(msg))
                {
                    res.success = false;
                }
                else
                {
                    res.success = true;
                }
                res.message = msg;
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }


        /// <summary>
        /// Read from system settings on every access, with "3" as the default. Both QueryBranchById
        /// and BuildSubOrderSystemSetting use it.
        /// </summary>
        public string AdmCustomerType
        {
            get
            {
                return SysSettingSrv.GetSystemValByVarId("adm_customer_type", "3");
            }
        }

        /// <summary>
        /// 系统参数服务
        /// </summary>
        protected ISysSettingService SysSettingSrv
        {
            get
            {
                return _sysSetSrv;
            }
        }

        /// <summary>
        /// Looks up a branch by id using the caller's context. The keys id, tradeType,
        /// filterTradeType and clsNo are required, while status and chainStoreType are optional.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody] JObject data)
        {
            QueryOneResponseDTO<BranchDTO> res = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }
                if (data["id"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "id");
                    return res;
                }
                if (data["tradeType"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "tradeType");
                    return res;
                }
                if (data["filterTradeType"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "filterTradeType");
                    return res;
                }
                if (data["clsNo"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "clsNo");
                    return res;
                }

                string id = data["id"].ToObject<string>();
                // An id made only of whitespace is rejected, but the untrimmed id is what gets
                // compared and sent on.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    res.success = false;
                    res.message = string.Format("请输入仓库编码！", id);
                    return res;
                }

                //“所有门店“不传后台，由前台统一处理
                if (id == "ALL" && AdmCustomerType != "2")
                {
                    res.data = new BranchDTO { id = "ALL", name = "所有分店", man = "", tel = "", apply_branch_no = "", apply_branch_name = "" };
                    res.count = 1;
                    return res;
                }

                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                string status = data["status"] == null ? "" : data["status"].ToObject<string>();
                // A missing chainStoreType becomes "0".
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();

                List<BranchDTO> branchs = new List<BranchDTO>();
                branchs = RPAS.QueryBranchById(id, CurrentBranchTradeType, tradeType, filterTradeType, clsNo, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, CurrentOperId, chainStoreType);

                // count reports how many branches matched, and data is filled only when exactly
                // one matched. For example, 3 matches give data null and count 3, while 0 matches
                // give count 0 and a not-found message without setting success to false.
                if (branchs != null && branchs.Count > 0)
                {
                    if (branchs.Count > 1)
                    {
                        res.data = null;
                        res.count = branchs.Count;
                    }
                    else
                    {
                        res.data = branchs[0];
                        res.count = branchs.Count;
                    }
                }
                else
                {
                    res.data = null;
                    res.count = 0;
                    res.message = string.Format("分店【{0}】不存在！", id);
                }
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// Returns a page of branches filtered by query text, trade types and class number. The
        /// required keys and the loadAll paging rule are the same as in QueryOrders.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody] JObject data)
        {
            GridResponseDTO<BranchDTO> res = new GridResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "rows");
                    return res;
                }
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "page");
                    return res;
                }
                if (data["tradeType"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "tradeType");
                    return res;
                }
                if (data["filterTradeType"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "tradeType");
                    return res;
                }
                if (data["clsNo"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "clsNo");
                    return res;
                }

                int? rows = data["rows"].ToObject<int?>();

                int? page = data["page"].ToObject<int?>();

                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                if (loadAll)
                {
                    rows = null;
                    page = null;
                }

                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                string status = data["status"] == null ? "" : data["status"].ToObject<string>();
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();
                int total = 0;
                List<BranchDTO> branchs = new List<BranchDTO>();
                // The service fills total through its out parameter. The caller's branch, area and
                // operator context decides which branches it returns.
                branchs = RPAS.QueryBranches(CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, clsNo, tradeType, filterTradeType, query, page, rows, out total, CurrentOperId, chainStoreType);

                // With loadAll, total becomes the number of rows returned, before the extra entry
                // below is added.
                if (loadAll)
                {
                    total = branchs.Count;
                }

                if (branchs != null && branchs.Count > 0)
                {
                    res.rows.AddRange(branchs);
                }
                res.total = total;

                // For branch "0000" the "ALL" entry is put first in rows on every call, and so on
                // every page. For example, 20 rows with a total of 45 become 21 rows with a total
                // of 46.
                if (CurrentBranchNo == "0000")
                {
                    //对于分店列表，总部需有“所有门店”选项
                    res.rows.Insert(0, new BranchDTO { id = "ALL", name = "所有分店", man = "", tel = "", apply_branch_no = "", apply_branch_name = "" });
                    res.total = total + 1;
                }

                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }

        }

        /// <summary>
        /// Lets the base class fill the settings first, then appends six more. JObject.Add throws
        /// if a property name already exists, so the base must not add any of these names.
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));
            setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));
            // adm_customer_type is sent to the client here, and QueryBranchById also uses it for
            // the "ALL" shortcut.
            setting.Add(new JProperty("admCustomerType", AdmCustomerType));
        }
    }
}
