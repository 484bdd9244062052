/*
 * A Web API controller for sheets whose trans_no is "RI", built on a generic sheet base controller
 * that calls back into the protected overrides here for price completion, sort and filter
 * expressions, amount recalculation, export column filtering and front-end settings. Every request
 * goes through one RIAppService, created in the constructor and reached through RISRV. Each list
 * request re-reads the "hq_wholesale" setting, which together with the operator, branch trade type
 * and area login decides which branches' sheets are visible. The public POST actions cover
 * sheet-number lookup, payment after approval, card type lookup, detail export and item selection.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Wsm
{
    /// <summary>
    /// 退货API
    /// </summary>
    public class RIController : BaseFSBusinessController<RIMasterDTO, RIDetailDTO, RIOrderDTO, RIItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Assigned in the constructor and not read anywhere in this class.
        /// </summary>
        private ISSSetting _poSet;
        /// <summary>
        /// Read on each query for the "hq_wholesale" value, with "0" as the default when it is not
        /// set.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// 退货接口的构造函数
        /// </summary>
        public RIController()
            : base(new RIAppService())
        {
            _poSet = new SSSetting();
        }

        /// <summary>
        /// The cast is valid because the constructor always passes an RIAppService to the base,
        /// which stores it as BaseAS.
        /// </summary>
        protected RIAppService RISRV
        {
            get { return (RIAppService)BaseAS; }
        }

        #region 自定义必须重写的方法

        /// <summary>
        /// 根据货号集合获取价格信息为空的商品明细
        /// </summary>
        /// <param name="branchNo">分店号</param>
        /// <param name="curOperId">操作员</param>
        /// <param name="curBranchNo">操作机构</param>
        /// <param name="queryParams">查询条件</param>
        /// <param name="itemNos">货号集合</param>
        /// <returns></returns>
        protected override List<RIDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Builds one detail per item number, in the same order, with only item_no set; a
            // repeated item number gives repeated rows and an empty list gives an empty result.
            List<RIDetailDTO> retDTO = new List<RIDetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new RIDetailDTO() { item_no = p }));
            // The service fills the price fields of these DTOs in place, so the same list is
            // returned once it completes.
            RISRV.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        /// <summary>
        /// Maps the front-end "sort" field to a key selector and sets asc only when "order" is
        /// exactly "asc", so a missing or other value means descending.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<RIOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            System.Linq.Expressions.Expression<Func<RIOrderDTO, object>> lambda = null;
            string filed = (data["sort"] != null) ? data["sort"].ToObject<string>() : "";
            string order = (data["order"] != null) ? data["order"].ToObject<string>() : "";
            asc = (order == "asc");
            // An empty or unrecognized sort field leaves lambda null.
            if (!string.IsNullOrEmpty(filed))
            {
                switch (filed)
                {
                    case "sheet_no":
                        lambda = e => e.sheet_no;
                        break;
                    case "approved":
                        // Value-type fields are wrapped in anonymous objects so the selector
                        // returns a reference type instead of a boxed value; string fields are
                        // returned directly.
                        lambda = e => new { e.approved };
                        break;
                    case "branch_name":
                        lambda = e => e.branch_name;
                        break;
                    case "sup_name":
                        lambda = e => e.sup_name;
                        break;
                    case "oper_date":
                        lambda = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        lambda = e => new { e.sheet_amt };
                        break;
                }
            }

            return lambda;
        }

        /// <summary>
        /// Turns query JSON into a list of predicates on sheet master rows; the base applies them,
        /// and each added condition narrows the result further.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            //判断是否是总店销售批发，总店有分店可供货
            string buySet = sysSetSrv.GetSystemValByVarId("hq_wholesale", "0");

            var wheres = new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, bool>>>();

            if (data["beginDate"] != null)
            {
                System.DateTime? bDate = data["beginDate"].ToObject<System.DateTime?>();
                if (bDate != null)
                    wheres.Add(m => m.oper_date >= bDate);
            }
            if (data["endDate"] != null)
            {
                var eDate = data["endDate"].ToObject<System.DateTime?>();
                if (eDate != null)
                {
                    // Moves a midnight end date to 23:59:59 of the same day, so sheets created
                    // during the end day are included.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    wheres.Add(m => m.oper_date <= eDate);
                }
            }
            //自定义查询条件
            if (data["memo"] != null)
            {
                var memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    wheres.Add(m => m.memo.Contains(memo));
                }
            }
            if (data["sheetNo"] != null)
            {
                var sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    wheres.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }
            if (data["operId"] != null)
            {
                var operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    wheres.Add(m => m.oper_id == operId);
                }
            }
            if (data["approved"] != null)
            {
                // "ALL" adds no filter, "TRUE" in any letter case keeps approved sheets
                // (approve_flag "1"), and any other value keeps the rest.
                string approvedStr = data["approved"].ToObject<string>().ToUpper();
                if (approvedStr != "ALL")
                {
                    if (approvedStr != "TRUE")
                    {
                        wheres.Add(m => m.approve_flag != "1");
                    }
                    else
                    {
                        wheres.Add(m => m.approve_flag == "1");
                    }
                }
            }
            //单据权限控制
            if (CurrentOperId != "1001")
            {
                // Parent list: every branch whose first four characters match a branch with
                // trade_type "1".
                EvmetorRepository rep = new EvmetorRepository();
                var parentQuery = from a in rep.t_bd_branch_info
                                  join b in rep.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                                  where a.trade_type == "1"
                                  select b.branch_no;
                if (CurrentBranchTradeType == "1")
                {
                    // A trade_type "1" login narrows the parent list to branch numbers that start
                    // with its own branch number.
                    parentQuery = parentQuery.Where(a => a.StartsWith(CurrentBranchNo));
                }
                List<string> lstParent = new List<string>();
                // Any() and ToList() run as separate queries; when nothing matches the list stays
                // empty, so the Contains checks below match nothing.
                if (parentQuery.Any())
                {
                    lstParent = parentQuery.ToList();
                }
                List<string> lstChild = new List<string>();
                // Child list: branches not of trade_type "5" whose branch_header is in the parent
                // list, then widened to every branch sharing their four-character prefix.
                var childQuery = from a in rep.t_bd_branch_info
                                 where a.trade_type != "5" && lstParent.Contains(a.branch_header)
                                 select a.branch_no;
                childQuery = from a in childQuery
                             join b in rep.t_bd_branch_info on a equals b.branch_no.Substring(0, 4)
                             select b.branch_no;
                if (childQuery.Any())
                {
                    lstChild = childQuery.ToList();
                }
                //判断是否是地区登录
                if (IsAreaLogin)
                {
                    //地区登录可列出所有下级门店
                    IOperGrantService operGrantService = new OperGrantService();
                    //获取门店权限必须要有地区信息
                    GrantBranch grantBraInfo = operGrantService.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    // Area logins see sheets of granted branches, compared by the first four
                    // characters of branch_no, but never sheets of branches in the parent or child
                    // lists.
                    List<string> grantBraList = grantBraInfo.GrantBranchNoList();
                    wheres.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                    wheres.Add(e => !lstChild.Contains(e.branch_no) && !lstParent.Contains(e.branch_no));
                }
                else if (CurrentBranchNo == "0000" && buySet == "1")
                {
                    //判断是否是总店销售批发，总店有分店可供货
                    wheres.Add(e => !lstChild.Contains(e.branch_no) && !lstParent.Contains(e.branch_no));
                }
                else if (CurrentBranchTradeType == "1" && buySet == "1")
                {
                    //判断是否是总店销售批发，子公司有分店可供货
                    wheres.Add(e => lstChild.Contains(e.branch_no) || lstParent.Contains(e.branch_no));
                }
                else
                {
                    //非总店不能操作其他门店的订单
                    wheres.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo || (!(m.sheet_no.Substring(2, 4) == CurrentBranchNo) && (m.branch_no.Substring(0, 4) == CurrentBranchNo) && (m.approve_flag == "1")));
                }
            }

            // Added whatever the operator, so only "RI" sheets are returned.
            wheres.Add(m => m.trans_no == "RI");

            if (data["customerNo"] != null)
            {
                var customerNo = data["customerNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(customerNo))
                {
                    wheres.Add(m => m.supcust_no == customerNo);
                }
            }
            // 按单据金额查询
            if (data["sheetAmt"] != null)
            {
                string valueStr = data["sheetAmt"].ToObject<string>();
                decimal valueInt = 0;
                // Only a parsable positive amount filters, and only strictly larger sheet_amt
                // passes: "100" keeps 100.01 but not 100; "0", negative or non-numeric input adds
                // no filter.
                if (decimal.TryParse(valueStr, out valueInt))
                {
                    if (valueInt > 0)
                    {
                        wheres.Add(e => e.sheet_amt != null && e.sheet_amt > valueInt);
                    }
                }
            }

            return wheres;
        }

        /// <summary>
        /// 导出明细
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <returns>导出结果</returns>
        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // Supplies "RIGrid" as the grid identifier only when the caller sent none; a given
            // gridFlag is passed to the base unchanged.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "RIGrid");
            }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// 退货查询
        /// </summary>
        /// <param name="data">条件</param>
        /// <returns>退货记录</returns>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            //判断是否是总店销售批发，总店有分店可供货
            string buySet = sysSetSrv.GetSystemValByVarId("hq_wholesale", "0");

            GridResponseDTO<object> retDTO = new GridResponseDTO<object>();
            try
            {
                // data, rows and page are required; each missing one returns success false with a
                // message naming it.
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["rows"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "rows");
                    return retDTO;
                }
                if (data["page"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "page");
                    return retDTO;
                }

                int? rowNum = data["rows"].ToObject<int?>();
                int? pageIndex = data["page"].ToObject<int?>();

                // Defaults to sheet_no in descending order, because asc is true only for "asc".
                string orderByField = (data["sort"] != null) ? data["sort"].ToObject<string>() : "sheet_no";
                string order = (data["order"] != null) ? data["order"].ToObject<string>() : "desc";
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Hyphens are removed before the contains match, so "RI-001" searches for "RI001".
                query = query.Replace("-", "");

                string supplyNo = "";
                if (data["supplyNo"] != null)
                {
                    supplyNo = data["supplyNo"].ToObject<string>();
                }

                var wheres = new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, bool>>>();
                // The base grant filter always comes first, and the branch rules below are added
                // on top of it.
                wheres.Add(CreateGrantBranchForVoucher());

                if (!string.IsNullOrEmpty(query))
                {
                    wheres.Add(t => t.sheet_no.Contains(query));
                }


                // Similar to the branch rules in CreateWhereExpression, with three differences:
                // area logins are not excluded from the parent and child lists, head branch "0000"
                // with wholesale on gets no branch filter, and the fallback is a plain prefix
                // match on trimmed branch_no.
                if (CurrentOperId != "1001")
                {
                    if (IsAreaLogin)
                    {
                        IOperGrantService operGrantService = new OperGrantService();
                        //获取门店权限必须要有地区信息
                        GrantBranch grantBraInfo = operGrantService.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                        List<string> grantBraList = grantBraInfo.GrantBranchNoList();
                        wheres.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                    }
                    else if (CurrentBranchNo == "0000" && buySet == "1")
                    {
                        //总店销售批发时不再限制门店
                    }
                    else if (CurrentBranchTradeType == "1" && buySet == "1")
                    {
                        //判断是否是总店销售批发，子公司有分店可供货
                        EvmetorRepository rep = new EvmetorRepository();
                        var parentQuery = from a in rep.t_bd_branch_info
                                          join b in rep.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                                          where a.trade_type == "1"
                                          select b.branch_no;
                        if (CurrentBranchTradeType == "1")
                        {
                            parentQuery = parentQuery.Where(a => a.StartsWith(CurrentBranchNo));
                        }
                        List<string> lstParent = new List<string>();
                        if (parentQuery.Any())
                        {
                            lstParent = parentQuery.ToList();
                        }
                        List<string> lstChild = new List<string>();
                        var childQuery = from a in rep.t_bd_branch_info
                                         where a.trade_type != "5" && lstParent.Contains(a.branch_header)
                                         select a.branch_no;
                        childQuery = from a in childQuery
                                     join b in rep.t_bd_branch_info on a equals b.branch_no.Substring(0, 4)
                                     select b.branch_no;
                        if (childQuery.Any())
                        {
                            lstChild = childQuery.ToList();
                        }
                        wheres.Add(e => lstChild.Contains(e.branch_no) || lstParent.Contains(e.branch_no));
                    }
                    else
                    {
                        wheres.Add(t => t.branch_no.Trim().StartsWith(CurrentBranchNo.Trim()));
                    }
                }

                if (!string.IsNullOrEmpty(supplyNo))
                {
                    wheres.Add(t => t.supcust_no == supplyNo);
                }

                bool asc = order == "asc";

                int total;
                // The service gets the fixed code "SO", the login's trade type and paging values
                // that may be null, and returns the full match count through total.
                var list = RISRV.QuerySheetNoList("SO", CurrentBranchTradeType, wheres, orderByField, asc, pageIndex, rowNum, out total, false);
                if (list != null && list.Count > 0) { retDTO.rows.AddRange(list); }

                retDTO.total = total;

            }
            catch (Exception ex)
            {
                // Any exception becomes success false with the exception message, and total keeps
                // its initial value.
                retDTO.success = false;
                retDTO.message = ex.Message;
            }
            return retDTO;
        }

        /// <summary>
        /// Adds this sheet type's flags to the settings object after the base entries; JObject.Add
        /// throws if the base already added a property with the same name.
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("riBySO", RISRV.RIBySO));
            setting.Add(new JProperty("promptPriceBelowCost", RISRV.PromptPriceBelowCost));
            setting.Add(new JProperty("payAfterApprove", RISRV.PayAfterApprove));
            //根据跟单据审核人员设置判断是否启用审核人员分级授权
            AuditBaseSetAppService auditSetSrv = new AuditBaseSetAppService();
            // The audit grant flag is looked up for the "RI" sheet type.
            setting.Add(new JProperty("isOpenAuditGrant", auditSetSrv.GetAuGrantBySheetId("RI")));
            setting.Add(new JProperty("vipManageByArea", RISRV.VipManageByArea));
            setting.Add(new JProperty("iswmusevip", RISRV.Iswmusevip));
        }

        [HttpPost]
        public QueryOneResponseDTO<object> PayAfterApprove([FromBody]JObject data)
        {
            
            var retDTO = new QueryOneResponseDTO<object>();
            try
            {
#region 参数解析
                // sheet_no, pay_type and pay_money are required; a null data object raises an
                // exception, which the catch below handles.
                if (data["sheet_no"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "sheet_no");
                    return retDTO;
                }
                if (data["pay_type"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "pay_type");
                    return retDTO;
                }
                if (data["pay_money"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "pay_money");
                    return retDTO;
                }
                string sheet_no = data["sheet_no"].ToObject<string>();
                string pay_type = data["pay_type"].ToObject<string>();
                // pay_money is sent as a string and parsed with decimal.Parse, so non-numeric text
                // throws and ends up as the error message with data set to 0.
                decimal pay_money = decimal.Parse(data["pay_money"].ToObject<string>());

                string oper_id=CurrentOperId;
                #endregion
                string message = string.Empty;
                decimal paid_in_amt = 0;
                // The service reports failure through its return value and fills message and
                // paid_in_amt by reference; on failure data is 0 instead of an object.
                if (RISRV.PayMoneyAfterApprove(sheet_no, pay_type, pay_money, oper_id, ref message, ref paid_in_amt))
                {
                    retDTO.success = true;
                    retDTO.data = new { paid_in_amt, master = RISRV.GetMaster(sheet_no) };
                }
                else
                {
                    retDTO.success = false;
                    retDTO.message = message;
                    retDTO.data = 0;
                }


                return retDTO;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                retDTO.data = 0;
                return retDTO;
            }

        }

        /// <summary>
        /// 根据名称查询会员卡号列表
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <returns>会员卡号列表</returns>
        [HttpPost]
        public GridResponseDTO<CardTypeDTO> QueryCardTypes([FromBody]JObject data)
        {
            var retDTO = new GridResponseDTO<CardTypeDTO>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                // A request for page "2" returns an empty success response without querying.
                if (data["page"] != null && data["page"].ToString() == "2")
                {
                    return retDTO;
                }

                int? rowNum = data["rows"] != null ? data["rows"].ToObject<int?>() : default(int?);
                int? pageIndex = data["page"] != null ? data["page"].ToObject<int?>() : default(int?);
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // loadAll clears both paging values, so the service is called without paging and
                // returns all matches.
                rowNum = !loadAll ? rowNum : default(int?);
                pageIndex = !loadAll ? pageIndex : default(int?);
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int total = 0;
                var list = new CardTypeAppService().QueryCardTypes(clsNo, query, IsAreaLogin, CurrentAreaNo, CurrentBranchNo, pageIndex, rowNum, out total);
                if (data["pid"] != null)
                {
                    string pid = data["pid"].ToObject<string>();
                    // The pid filter runs in memory after the service query, with both sides
                    // trimmed.
                    list = list.Where(t => t.pid.Trim() == pid.Trim()).ToList();
                }
                if (loadAll)
                {
                    // With loadAll, total is the count after pid filtering; with paging it stays
                    // the count reported by the service.
                    total = list.Count;
                }
                if (list != null && list.Count > 0) { retDTO.rows.AddRange(list); }
                retDTO.total = total;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
            }
            return retDTO;
        }

        /// <summary>
        /// Recomputes the detail amounts from price, quantity and tax, treating any null as zero.
        /// </summary>
        protected override void ResumDetailDTO(ref RIDetailDTO item)
        {
            item.sub_amt = (item.valid_price ?? 0) * (item.real_qty ?? 0);
            // Tax is taken out of a tax-inclusive amount: valid_price 11.3 with real_qty 10 gives
            // sub_amt 113, and tax 0.13 gives 113 × 0.13 / 1.13 = 13.
            item.tax_amt = (item.sub_amt ?? 0) * (item.tax ?? 0) / (1 + (item.tax ?? 0));
            item.sale_amt = (item.sale_price ?? 0) * (item.real_qty ?? 0);
            item.orgi_amt = (item.orgi_price ?? 0) * (item.real_qty ?? 0);
        }

        #endregion

        /// <summary>
        /// Drops package_ratio from the export table when present, then lets the base apply its own
        /// column rules.
        /// </summary>
        protected override void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
            if (dt.Columns.Contains("package_ratio"))
            {
                dt.Columns.Remove("package_ratio");
            }
            base.FilterExportCols(data, sheetNo, dt);
        }

        [HttpPost]
        public override GridResponseDTO<RIItemDTO> LoadSelectItems([FromBody]JObject data)
        {
            var retDTO = new GridResponseDTO<RIItemDTO>();
            // Sets "RI" as the controller name, replacing any value the caller sent, so the base
            // loads items for this sheet type.
            data["Controller"] = "RI";
            retDTO = base.LoadSelectItems(data);
            return retDTO;
        }

    }
}
