/*
 * Serves phone API calls for sheets whose master rows carry trans_no "AO": listing them with
 * filters, sorting and paging, and approving one by sheet number. MQueryOrders reads paging values
 * from the JSON body, asks CreateWhereExpression for a list of predicates and
 * CreateOrderByExpression for a sort key, then passes everything to _sheetAS.GetOrders.
 * CreateWhereExpression limits which branches' sheets are visible to anyone but operator "1001",
 * using self-joins on the branch table that match the first four characters of branch_no, and uses
 * GetGrantBranch for area logins. ApproveSheet loads the master and details and hands them to the
 * service's ApproveSheet. Both endpoints turn bad input and exceptions into a response with
 * success set to false and a message.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Phone.Rtm
{
    /// <summary>
    /// 门店库存盘点单
    /// </summary>
    public class MAOController : BaseSheetController<
        AOMasterDTO, AODetailDTO, AOOrderDTO,
        t_fm_cash_master, t_fm_cash_detail>
    {
        /// <summary>
        /// The AOAppService instance is handed to the base controller; the AOAS property below
        /// expects BaseAS to be of this type.
        /// </summary>
        public MAOController()
            : base(new AOAppService())
        {
        }

        /// <summary>
        /// Typed access for AO-specific service calls such as IsBranchHeader and
        /// GetGrantBranchForSheet; the direct cast throws if BaseAS holds another service type.
        /// </summary>
        protected AOAppService AOAS
        {
            get { return (AOAppService)BaseAS; }
        }

        #region 接口方法

        /// <summary>
        /// 查询单据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<AOOrderDTO> MQueryOrders([FromBody]JObject data)
        {
            QueryListResponseDTO<AOOrderDTO> resp =
                   new QueryListResponseDTO<AOOrderDTO>();

            try
            {
                // A missing body returns at once with a message naming "data" instead of failing
                // later on the indexer.
                if (data == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp;
                }

                // Each paging value stays null when its key is absent or blank and is passed on to
                // GetOrders as null; non-numeric text makes int.Parse throw, which the catch below
                // turns into a failed response carrying the parse message.
                int? pageIndex = null;
                int? pageSize = null;

                if (data["pageIndex"] != null &&
                    !string.IsNullOrWhiteSpace(data["pageIndex"].ToString()))
                {
                    pageIndex = int.Parse(data["pageIndex"].ToString());
                }
                if (data["pageSize"] != null &&
                    !string.IsNullOrWhiteSpace(data["pageSize"].ToString()))
                {
                    pageSize = int.Parse(data["pageSize"].ToString());
                }

                int totalCount;
                // The predicate list and the sort key are built separately; asc is filled as an
                // out value by CreateOrderByExpression.
                var whereExpr = CreateWhereExpression(data);
                bool asc;
                var orderbyExpr = CreateOrderByExpression(data, out asc);

                List<AOOrderDTO> orders = _sheetAS.GetOrders(
                    whereExpr, pageIndex, pageSize, orderbyExpr, asc, out totalCount);

                resp.data.AddRange(orders);
                return resp;
            }
            catch (Exception ex)
            {
                // Any exception from parsing, query building or the service ends here, so the
                // caller always gets a response object rather than an error status.
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            }
        }

        #endregion

        #region 逻辑方法

        /// <summary>
        /// 生成Query表达式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_cash_master, bool>>>
            CreateWhereExpression(JObject data)
        {
            List<string> grantBranch;
            // Starts from the base predicates and appends every filter below to the same list.
            var whereExprs = base.CreateWhereExpression(data);

            EvmetorRepository evmetorRep = new EvmetorRepository();

            #region 查询权限

            // Operator "1001" skips this branch-visibility block and also the grant-branch block
            // further down.
            if (CurrentOperId != "1001")
            {
                List<string> lstParent = new List<string>();
                List<string> lstChild = new List<string>();

                #region 查询上级
                // Self-join pairing each branch a with every branch b whose first four characters
                // equal a.branch_no, keeping pairs where a.trade_type is "1" and yielding b's
                // number; for example a = "0101" matches b = "0101" and b = "010102".
                var queryParent = evmetorRep.t_bd_branch_info
                    .Join(evmetorRep.t_bd_branch_info,
                    a => a.branch_no,
                    b => b.branch_no.Substring(0, 4),
                    (a, b) => new { a, b })
                    .Where(pair => (pair.a.trade_type == "1"))
                    .Select(pair => pair.b.branch_no);
                // When the current branch's trade type is "1", the result is narrowed to numbers
                // that start with the current branch number.
                if (CurrentBranchTradeType == "1")
                {
                    queryParent = queryParent.Where(a => a.StartsWith(CurrentBranchNo));
                }
                lstParent = new List<string>();
                // Any and ToList run as two separate queries; with no rows the list stays empty.
                if (queryParent.Any())
                {
                    lstParent = queryParent.ToList();
                }
                #endregion

                #region 查询下级
                lstChild = new List<string>();
                // Takes branches not of trade_type "5" whose branch_header is in lstParent, then
                // the join widens each to every branch sharing those first four characters.
                var queryChild = evmetorRep.t_bd_branch_info
                    .Where(a => a.trade_type != "5" && lstParent.Contains(a.branch_header))
                    .Select(a => a.branch_no);

                queryChild = queryChild.Join(evmetorRep.t_bd_branch_info,
                    a => a,
                    b => b.branch_no.Substring(0, 4),
                    (a, b) => b.branch_no);

                if (queryChild.Any())
                {
                    lstChild = queryChild.ToList();
                }
                #endregion

                // The global flag chooses which of the two filters below uses the parent and child
                // lists.
                var isBranchLeague = EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.IsBranchLeague; //是否是加盟商连锁

                // League mode shows sheets whose branch is in either list; otherwise sheets whose
                // branch is in lstChild are excluded.
                if (isBranchLeague)
                {
                    //允许查询下级
                    //lstChild.Contains(e.branch_no) 表示当前用户的下级门店
                    //lstParent.Contains(e.branch_no) 表示当前用户的上级门店
                    whereExprs.Add(e => lstChild.Contains(e.branch_no) || lstParent.Contains(e.branch_no));
                }
                else
                {
                    //只能查询自己门店
                    whereExprs.Add(e => !lstChild.Contains(e.branch_no));
                }
            }

            #endregion

            // This filter is added for every caller, including operator "1001".
            whereExprs.Add(m => m.trans_no == "AO");

            bool approved;
            // A value that bool.TryParse rejects adds no filter; true keeps approve_flag "1" and
            // false keeps every other flag value.
            if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out approved))
            {
                if (approved)
                    whereExprs.Add(x => x.approve_flag == "1");
                else
                    whereExprs.Add(x => x.approve_flag != "1");
            }

            if (data["searchVal"] != null)
            {
                // One search text matches a sheet number substring, an exact branch number, or any
                // four-character branch whose name contains the text.
                var sheet_no = data["searchVal"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheet_no))
                {
                    //门店名称筛选
                    var lstBranchNo = evmetorRep.t_bd_branch_info
                        .Where(a => a.branch_name.Contains(sheet_no)
                            && a.branch_no.Length == 4)
                        .Select(a => a.branch_no)
                        .ToList();

                    whereExprs.Add(m => m.sheet_no.Contains(sheet_no) || m.branch_no == sheet_no
                        || lstBranchNo.Contains(m.branch_no));
                }
            }

            // The begin date is inclusive, compared directly against oper_date.
            if (data["beginDate"] != null)
            {
                var bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate.HasValue)
                {
                    whereExprs.Add(m => m.oper_date >= bDate);
                }
            }

            if (data["endDate"] != null)
            {
                var eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate.HasValue)
                {
                    // A date at midnight becomes 23:59:59 of that day so the whole end day is
                    // included; a date that already has a time part is pushed later by the same
                    // amount.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    whereExprs.Add(m => m.oper_date <= eDate);
                }
            }

            //连锁权限验证
            grantBranch = GetGrantBranch(CurrentOperId, CurrentBranchNo,
                                            IsAreaLogin, CurrentAreaNo, true);

            // Second visibility layer; each filter here compares the first four characters of the
            // sheet's branch_no, so a sheet from "010102" counts as branch "0101".
            if (CurrentOperId != "1001")
            {
                if (IsAreaLogin)
                {
                    // Area logins see only sheets whose branch prefix is in the list
                    // GetGrantBranch produced.
                    whereExprs.Add(x => grantBranch.Contains(x.branch_no.Substring(0, 4)));
                }
                else
                {
                    // Branch "0000" sees branches headed by "0000"; if none exist, no filter is
                    // added here.
                    if (CurrentBranchNo == "0000")
                    {
                        var branchList = evmetorRep.t_bd_branch_info
                       .Where(b => b.branch_header == "0000")
                       .Select(b => b.branch_no);

                        if (branchList.Any())
                        {
                            var branchList1 = branchList.ToList();
                            whereExprs.Add(x => branchList1.Contains(x.branch_no.Substring(0, 4)));
                        }
                    }
                    else
                    {
                        // A header branch sees branches it heads, plus itself when its trade type
                        // is "1"; any other branch sees only sheets with its own prefix.
                        if (AOAS.IsBranchHeader(CurrentBranchNo))
                        {
                            var branchList = evmetorRep.t_bd_branch_info
                           .Where(b => b.branch_header == this.CurrentBranchNo
                                || (b.trade_type == "1" && b.branch_no == this.CurrentBranchNo))
                           .Select(b => b.branch_no);

                            // As above, an empty branch list adds no filter.
                            if (branchList.Any())
                            {
                                var branchList2 = branchList.ToList();
                                whereExprs.Add(x => branchList2.Contains(x.branch_no.Substring(0, 4)));
                            }
                        }
                        else
                        {
                            whereExprs.Add(x =>
                            x.branch_no.Substring(0, 4) == this.CurrentBranchNo);
                        }
                    }
                }
            }
            return whereExprs;
        }

        /// <summary>
        /// 获取门店权限
        /// </summary>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="notChild">不查询下级门店</param>
        /// <returns></returns>
        protected List<string> GetGrantBranch(string currentOperId, string currentBranchNo, bool isAreaLogin
            , string currentAreaNo, bool notChild = true)
        {
            // Returns an empty list for operator "1001", the current branch alone for non-area
            // logins, and a service-provided list for area logins.
            List<string> listBranchNo = new List<string>();

            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // The service builds the grant for the area; GrantBranchNoList gives its
                    // branch numbers.
                    GrantBranch g = AOAS.GetGrantBranchForSheet(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    List<string> res = g.GrantBranchNoList();

                    EvmetorRepository evmetorRep = new EvmetorRepository();

                    // Same parent self-join as in CreateWhereExpression, but without narrowing to
                    // the current branch.
                    var queryParent =
                    (
                        from mrp in evmetorRep.t_bd_branch_info
                        join p in evmetorRep.t_bd_branch_info
                            on mrp.branch_no equals p.branch_no.Substring(0, 4)
                        where mrp.trade_type == "1"
                        select p.branch_no
                    );

                    var lstBranch = new List<string>();
                    if (queryParent.Any())
                    {
                        // lstBranch first holds the parent numbers; it is replaced by the child
                        // numbers only when the child query returns rows.
                        lstBranch = queryParent.ToList();

                        //查找所有旗下门店
                        var queryBranch =
                        (
                            from mrp in evmetorRep.t_bd_branch_info
                            where mrp.trade_type != "5"
                                && lstBranch.Contains(mrp.branch_header)
                            select mrp.branch_no
                        );

                        // Widens each child to every branch whose first four characters equal it.
                        queryBranch =
                        (
                            from a in queryBranch
                            join b in evmetorRep.t_bd_branch_info
                                on a equals b.branch_no.Substring(0, 4)
                            select b.branch_no
                        );

                        if (queryBranch.Any())
                        {
                            lstBranch = queryBranch.ToList();
                        }
                    }

                    // With notChild true, the default and the value CreateWhereExpression passes,
                    // granted branches found in lstBranch are dropped; for example res
                    // {"0101","0201"} with "0101" in lstBranch leaves {"0201"}.
                    if (notChild)
                    {
                        res = res.FindAll(s => !lstBranch.Contains(s));
                    }

                    listBranchNo = res;
                }
                else
                {
                    listBranchNo.Add(currentBranchNo);
                }
            }

            return listBranchNo;
        }

        /// <summary>
        /// 根据传递过来的JSON对象，获取排序表达式
        /// </summary>
        /// <param name="data"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        protected override Expression<Func<AOOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<AOOrderDTO, object>> orderbyExpr = null;
            // Missing sort or order keys are treated as empty strings.
            var fieldname = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var orderDesc = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact lowercase "asc" sorts ascending; "ASC", "desc" or a missing value
            // give descending.
            asc = orderDesc == "asc" ? true : false;

            if (!string.IsNullOrEmpty(fieldname))
            {
                // Field names outside the three cases leave orderbyExpr null, and that null is
                // what the caller receives.
                switch (fieldname)
                {
                    case "sheet_no":
                        orderbyExpr = (e => e.sheet_no);
                        break;
                    case "branch_name":
                        orderbyExpr = (e => e.branch_name);
                        break;
                    case "oper_date":
                        orderbyExpr = (e => new { oper_date = e.oper_date });
                        break;
                    default:
                        break;
                }
            }

            return orderbyExpr;
        }

        /// <summary>
        /// 盘点单审核
        /// </summary>
        /// <param name="data">
        ///     sheetno:string = 单据编码
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public override ApproveResponseDTO<AOMasterDTO> ApproveSheet(
            [FromBody]JObject data)
        {
            ApproveResponseDTO<AOMasterDTO> resp = new ApproveResponseDTO<AOMasterDTO>();

            try
            {
                if (data == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp;
                }
                // The key must be present; a present but empty value is passed on to the service
                // unchanged.
                if (data["sheetno"] == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "sheetno");
                    return resp;
                }

                string errorMsg = "";
                string sheetNo = data["sheetno"].ToString();
                // The service fills focus with the key and field that caused a failure, so the
                // client can point at the offending input.
                var focus = new FocusHelper();

                //获取master
                var master = _sheetAS.GetMaster(sheetNo);

                //获取details
                List<string> sheetNos = new List<string>();
                sheetNos.Add(sheetNo);
                // Details are fetched through the list-based call with a single sheet number.
                var details = _sheetAS.GetDetails(sheetNos);

                // A null result means the approval failed, with the reason written into errorMsg
                // through the ref parameter.
                var masterDTO = _sheetAS.ApproveSheet(
                    master, details, CurrentOperId, CurrentOperName,
                    CurrentBranchNo, CurrentBranchName, ref errorMsg, focus);

                if (masterDTO == null)
                {
                    // Focus is attached only when both its key and its field were set.
                    if (focus.key != null && !string.IsNullOrEmpty(focus.field))
                    {
                        resp.focus = focus;
                    }

                    resp.success = false;
                    resp.message = errorMsg;
                    return resp;
                }

                // errorMsg is passed on on success as well, so any text the service wrote there
                // reaches the client.
                resp.master = masterDTO;
                resp.message = errorMsg;
                return resp;
            }
            catch (Exception ex)
            {
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            }
        }
        #endregion
    }
}
