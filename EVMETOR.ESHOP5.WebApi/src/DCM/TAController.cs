/*
 * Serves the "TA" sheets stored in t_im_sheet_master through the shared business controller,
 * backed by a TAAppService instance that it hands to the base constructor and later recovers by
 * cast. It supplies the hooks the base class calls: list filters, sort key, item price completion
 * and extra page settings. It also adds POST endpoints for branch lookups, approving or rejecting
 * a sheet, and a per-branch boolean check. Each added endpoint reports bad input and exceptions
 * through success=false plus a message instead of throwing to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.DCM;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// The generic arguments bind the base controller to this module's DTO types and to the
    /// t_im_sheet_master and t_im_sheet_detail entities, which the filter and sort hooks below are
    /// typed against.
    /// </summary>
    public class TAController : BaseBusinessController<TAMasterDTO, TADetailDTO, TAOrderDTO, TAItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// The service created here is what the base stores as BaseAS, and TAAS depends on it being
        /// a TAAppService.
        /// </summary>
        public TAController()
            : base(new TAAppService())
        { }


        protected TAAppService TAAS
        {
            // The cast would throw InvalidCastException if BaseAS held any other service type.
            get { return (TAAppService)BaseAS; }
        }

        /// <summary>
        /// Builds one DTO per item number, holding only item_no, in input order with duplicates
        /// kept, so an empty itemNos gives an empty list.
        /// </summary>
        protected override List<TADetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<TADetailDTO> retDTO = new List<TADetailDTO>();
            itemNos.ForEach(p => {
                retDTO.Add(new TADetailDTO() { item_no = p });
            });
            //商品价格
            TAAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Each filter below adds its own predicate only when its key is present and its value
            // is non-empty, so an empty JObject leaves just the branch-scope and trans_no
            // predicates.
            List<Expression<Func<t_im_sheet_master, bool>>> exps = new List<Expression<Func<t_im_sheet_master, bool>>>();
            //开始时间
            if (data["beginDate"] != null)
            {
                // A JSON null converts to a null DateTime?, which skips the filter.
                DateTime? bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate.HasValue)
                {
                    exps.Add(m => m.oper_date >= bDate);
                }
            }
            //结束时间
            if (data["endDate"] != null)
            {
                DateTime? eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate.HasValue)
                {
                    // Moves the end bound to 23:59:59 after the given value, so a date-only value
                    // includes the whole day; a value carrying a time of 08:00 instead reaches
                    // 07:59:59 on the next day.
                    eDate = ((DateTime)eDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    exps.Add(m => m.oper_date <= eDate);
                }
            }
            //备注
            if (data["memo"] != null)
            {
                string memo = data["memo"].ToObject<string>();
                if (!String.IsNullOrEmpty(memo))
                {
                    // Substring match on memo, not equality.
                    exps.Add(m => m.memo.Contains(memo));
                }
            }
            //单据号
            if (data["sheetNo"] != null)
            {
                string sheetNo = data["sheetNo"].ToObject<string>();
                if (!String.IsNullOrEmpty(sheetNo))
                {
                    exps.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }
            //操作员编码
            if (data["operId"] != null)
            {
                string operId = data["operId"].ToObject<string>();
                if (!String.IsNullOrEmpty(operId))
                {
                    exps.Add(m => m.oper_id == operId);
                }
            }
            if (data["approved"] != null)
            {
                // Upper-casing makes "true" and "True" match TRUE; "ALL" adds no predicate, and
                // any other text, including "false", selects sheets whose approve_flag is not "1".
                string approved = data["approved"].ToObject<string>().ToUpper();
                if (approved != "ALL")
                {
                    if (approved == "TRUE") {
                        exps.Add(x => x.approve_flag=="1");
                    } else {
                        exps.Add(x => x.approve_flag != "1");
                    }
                }
            }
            // When the operator id equals "1001" no branch-scope predicate is added, so all
            // branches are visible.
            if (CurrentOperId != "1001")
            {
                // Operators at branch "0000" are scoped by area grants or by branch_flag; other
                // branches are scoped by branch_flag alone.
                if (CurrentBranchNo == "0000")
                {
                    if (IsAreaLogin)
                    {
                        IOperGrantService ogSrv = new OperGrantService();
                        // Loads the branches granted to this operator and area, and only sheets
                        // whose branch_no begins with one of those four-character codes pass.
                        GrantBranch gb = ogSrv.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                        List<string> grantBraList = gb.GrantBranchNoList();
                        exps.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                    }
                    else
                    {
                        //总部权限
                        if (TAAS.TransApprHQ)
                        {
                            // With the TransApprHQ setting on, every sheet whose approve_flag is
                            // "1" is also visible, whatever its branch_flag.
                            exps.Add(m => (m.branch_flag.Substring(0, 4)) == CurrentBranchNo || m.approve_flag=="1");
                        }
                        else
                        {
                            exps.Add(m => (m.branch_flag.Substring(0, 4)) == CurrentBranchNo);
                        }
                    }

                }
                else
                {
                    //非总店登陆
                    exps.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo);
                }
            }
            // Added unconditionally, so only rows whose trans_no is "TA" are ever returned.
            exps.Add(m => m.trans_no == "TA");
            //门店编码
            if (data["branchNo"] != null)
            {
                string branchNo = data["branchNo"].ToObject<string>();
                if (!String.IsNullOrEmpty(branchNo))
                {
                    // Prefix match, so a short branchNo also selects every branch whose number
                    // begins with it.
                    exps.Add(m => m.branch_no.StartsWith(branchNo));
                }
            }
            if (data["hqAppriveStatus"] != null)
            {
                string hqAppriveStatus = data["hqAppriveStatus"].ToObject<string>();
                // Unlike approved, "all" is compared case-sensitively, and any other value must
                // equal other_appr_flag exactly.
                if (!String.IsNullOrEmpty(hqAppriveStatus) && hqAppriveStatus != "all")
                {
                    exps.Add(m => m.other_appr_flag == hqAppriveStatus);
                }
            }
            return exps;
        }

        protected override Expression<Func<TAOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<TAOrderDTO, object>> orderBy = null;
            // Missing sort or order keys become empty strings rather than nulls.
            string sort = data["sort"]!=null? data["sort"].ToObject<string>():"";
            string order = data["order"] != null ? data["order"].ToObject<string>():"";
            // Only the exact text "asc" sorts ascending; "ASC", empty or anything else gives
            // descending.
            asc = order == "asc";
            if (!String.IsNullOrEmpty(sort))
            {
                // An empty or unrecognised sort key leaves orderBy null and returns it as such.
                switch (sort)
                {
                    case "sheet_no":
                        orderBy = e => e.sheet_no;
                        break;
                    case "approved":
                        // The approved, oper_date and sheet_amt keys return a one-member anonymous
                        // object rather than the raw member, unlike the string-named keys.
                        orderBy = e => new { e.approved };
                        break;
                    case "branch_name":
                        orderBy = e => e.branch_name;
                        break;
                    case "d_branch_name":
                        orderBy = e => e.d_branch_name;
                        break;
                    case "oper_date":
                        orderBy = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        orderBy = e => new { e.sheet_amt };
                        break;
                }
            }
            return orderBy;
        }

        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            //试销门店(如果不存在试销门店则关注的试销门店为空)
            BranchDTO currentBraDTO = TAAS.GetCurrentTryStock(CurrentBranchNo, CurrentBranchTradeType,IsAreaLogin,CurrentAreaNo,CurrentOperId);

            // Base settings are added first; JObject.Add throws if a property name already exists,
            // so the base must not add the keys below.
            base.BuildSubOrderSystemSetting(setting);
            //查询范围天数
            setting.Add(new JProperty("queryDayRange", TAAS.QueryDayRange));
            setting.Add(new JProperty("currentTryStockNo", currentBraDTO.id));
            setting.Add(new JProperty("currentTryStockName", currentBraDTO.name));
            setting.Add(new JProperty("transApprArea", TAAS.TransApprArea));
            setting.Add(new JProperty("transApprHQ", TAAS.TransApprHQ));
        }

        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // Supplies "TAGrid" only when the caller sent no gridFlag, so a caller-provided value
            // is kept.
            if (data["gridFlag"]==null)
            {
                data.Add("gridFlag","TAGrid");
            }
            return base.ExportDetail(data);
        }

        protected override void BuildSubQuerySystemSetting(JObject setting)
        {
            // Area logins get canCreate false; every other login gets true.
            bool canCreate = !IsAreaLogin;
            setting.Add(new JProperty("canCreate", canCreate));
        }

        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            GridResponseDTO<BranchDTO> retDTO = new GridResponseDTO<BranchDTO>();
            try
            {
                // The checks run in this order and stop at the first missing key; tradeType,
                // filterTradeType and clsNo must be present even though the reads below fall back
                // to "".
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["rows"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "rows");
                    return retDTO;
                }
                if (data["page"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "page");
                    return retDTO;
                }

                if (data["tradeType"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "tradeType");
                    return retDTO;
                }
                if (data["filterTradeType"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "filterTradeType");
                    return retDTO;
                }
                if (data["clsNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "clsNo");
                    return retDTO;
                }
                int? pageSize = data["rows"].ToObject<int?>(); //每页记录
                int? pageIndex = data["page"].ToObject<int?>();   //当前页
                // loadAll defaults to false; when true, both paging values become null, so the
                // service is asked for every row.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                pageSize = loadAll ? null : pageSize;
                pageIndex = loadAll ? null : pageIndex;

                // query is the only optional filter and defaults to "".
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                CommonAppService cmnASrv = new CommonAppService();
                string curTradeType = CurrentBranchTradeType;
                int total;
                List<BranchDTO> datas = new List<BranchDTO>();
                datas = cmnASrv.QueryBranches(CurrentBranchNo,curTradeType,IsAreaLogin,CurrentAreaNo, clsNo,tradeType, filterTradeType, query, pageIndex, pageSize, out total,CurrentOperId,"0","0","");
                // Keeps only branches whose id starts with the current branch number, for example
                // "0101" but not "0201" when the current branch is "01"; this runs after the
                // service has paged, so a page can hold fewer rows than requested.
                datas = datas.Where(t => t.id.StartsWith(CurrentBranchNo)).ToList();
                //仅门店所属总部调拨单审批
                if (loadAll)
                {
                    // For loadAll the total is recounted after the prefix filter; for paged
                    // requests total keeps the service's count, which can include rows filtered
                    // out above.
                    total = datas.Count();
                }
                if (datas != null && datas.Count > 0)
                {
                    retDTO.rows.AddRange(datas);
                }
                retDTO.total = total;
                return retDTO;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the service call, is returned as its message
                // with success false.
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }

        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            QueryOneResponseDTO<BranchDTO> retDTO = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                // The same required keys as QueryBranches apply, except that id replaces rows and
                // page.
                if (data["id"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "id");
                    return retDTO;
                }
                if (data["tradeType"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "tradeType");
                    return retDTO;
                }
                if (data["filterTradeType"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "filterTradeType");
                    return retDTO;
                }
                if (data["clsNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "clsNo");
                    return retDTO;
                }
                string id = data["id"].ToObject<string>();
                // An id made only of spaces is rejected with a prompt message.
                if (String.IsNullOrEmpty(id.Trim()))
                {
                    retDTO.success = false;
                    retDTO.message = String.Format("请输入仓库编码！", id);
                    return retDTO;
                }
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                CommonAppService cmnASrv = new CommonAppService();
                string curTradeType = CurrentBranchTradeType;
                List<BranchDTO> datas = cmnASrv.QueryBranchById(id, curTradeType, tradeType, filterTradeType, clsNo, CurrentBranchNo,IsAreaLogin,CurrentAreaNo,CurrentOperId, "0", "0", "");
                // Applies the same current-branch prefix filter as QueryBranches.
                datas = datas.Where(t => t.id.StartsWith(CurrentBranchNo)).ToList();
                if (datas != null && datas.Count > 0)
                {
                    // More than one match leaves data null but reports the count, so the caller
                    // can tell an ambiguous id from a missing one.
                    if (datas.Count > 1)
                    {
                        retDTO.data = null;
                        retDTO.count = datas.Count;
                    }
                    else
                    {
                        retDTO.data = datas[0];
                        retDTO.count = datas.Count;
                    }
                }
                else
                {
                    // No match after filtering gives count 0 and a not-found message naming the
                    // id.
                    retDTO.data = null;
                    retDTO.count = 0;
                    retDTO.message = String.Format("仓库【{0}】不存在！", id);
                }
                return retDTO;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }

        [HttpPost]
        public ApproveResponseDTO<TAMasterDTO> AgreeOrDisagreeSheet([FromBody]
        JObject data)
        {
            ApproveResponseDTO<TAMasterDTO> retDTO = new ApproveResponseDTO<TAMasterDTO>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["master"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "master");
                    return retDTO;
                }
                // Passed by ref so the service can return a message both on failure and on
                // success.
                string SheetMsg = "";
                TAMasterDTO masterDTO = data["master"].ToObject<TAMasterDTO>();
                // The current branch, operator, operator name and area-login flag come from the
                // controller's context, not from the request body.
                TAMasterDTO result = TAAS.AgreeOrDisagreeSheet(CurrentBranchNo, CurrentOperId, CurrentOperName,masterDTO,IsAreaLogin,ref SheetMsg);
                //主表不存在
                if (result == null)
                {
                    retDTO.success = false;
                    retDTO.message = SheetMsg;
                    return retDTO;
                }
                retDTO.master = result;
                // On success the service message, which may still be empty, goes back alongside
                // the returned master.
                retDTO.message = SheetMsg;
                return retDTO;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }

        [HttpPost]
        public QueryOneResponseDTO<Boolean> IsJiaMengStore([FromBody]JObject data)
        {
            QueryOneResponseDTO<Boolean> retDTO = new QueryOneResponseDTO<Boolean>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["branch_no"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "branch_no");
                    return retDTO;
                }
                // branch_no is passed as given, without trimming or empty check; data holds the
                // service's boolean answer.
                string branchNo = data["branch_no"].ToObject<string>();
                retDTO.data=TAAS.IsJiaMengStore(branchNo);
                return retDTO;
            }
            catch (Exception ex)
            {
                // As in the other endpoints, any exception is returned as its message with success
                // false.
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }
    }
}
