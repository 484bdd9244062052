/*
 * Serves the HTTP endpoints for SO sales sheets on top of a generic sheet controller base. It
 * supplies the SO-specific pieces that the base calls back into: list filters, sort keys, export
 * column fixes, detail recalculation and the extra settings sent to the client. It also adds its
 * own endpoints for the sheet-number picker, voucher import, payment after approval, credit and
 * presale lookups, customers and card types. Most work is handed to the SOAppService that the
 * constructor passes to the base, reached through SOSRV. Branch visibility rules are rebuilt on
 * each request from branch data and the hq_wholesale system setting.
 */
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Application.Vip;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Wsm
{
    /// <summary>
    /// The generic arguments bind the base controller to the SO master, detail, order-list, item
    /// and barcode DTOs and to the t_wm_sheet_master and t_wm_sheet_detail entities, so base
    /// filters and sorts are typed against those.
    /// </summary>
    public class SOController : BaseFSBusinessController<SOMasterDTO, SODetailDTO, SOOrderDTO, SOItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Set once in the constructor to a new SSSetting instance.
        /// </summary>
        ISSSetting _poSet;


        /// <summary>
        /// Created per controller instance; read for the "hq_wholesale" setting, with "0" as the
        /// fallback value, which switches the branch-visibility rules in CreateWhereExpression and
        /// QuerySheetNoList.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// The SOAppService handed to the base is the object that SOSRV later casts back, so both
        /// must stay the same type.
        /// </summary>
        public SOController()
            : base(new SOAppService())
        {
            _poSet = new SSSetting();
        }

        /// <summary>
        /// Typed view of the base's service; the cast only holds because the constructor supplies
        /// an SOAppService.
        /// </summary>
        protected SOAppService SOSRV
        {
            get
            {
                return (SOAppService)this.BaseAS;
            }
        }

        /// <summary>
        /// Builds one stub detail per requested item number, keeping input order and duplicates,
        /// and lets the service fill the price fields in place on that list.
        /// </summary>
        protected override List<SODetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<SODetailDTO> retDTO = new List<SODetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new SODetailDTO() { item_no = p }));
            this.SOSRV.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        /// <summary>
        /// Maps the grid's sort column name to a key selector; an empty or unrecognised sort yields
        /// null, and asc is true only for the exact text "asc", so a missing order means
        /// descending.
        /// </summary>
        protected override Expression<Func<SOOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<SOOrderDTO, object>> expTmp = null;
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = order == "asc";

            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        expTmp = e => e.sheet_no;
                        break;
                    case "approved":
                        // The approved, oper_date and sheet_amt keys are wrapped in a one-member
                        // anonymous object instead of being returned directly; the string columns
                        // are returned as they are.
                        expTmp = e => new { approved = e.approved };
                        break;
                    case "branch_name":
                        expTmp = e => e.branch_name;
                        break;
                    case "sup_name":
                        expTmp = e => e.sup_name;
                        break;
                    case "oper_date":
                        expTmp = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        expTmp = e => new { sheet_amt = e.sheet_amt };
                        break;
                    default:
                        break;
                }
            }
            return expTmp;
        }

        /// <summary>
        /// Returns the predicates the base combines for the SO sheet list. Request filters are
        /// added only when present and non-empty, then a branch-visibility rule is added for every
        /// operator except "1001", and the SO transaction filter is always added.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Read on every call, so a change to the setting applies to the next request.
            string isHeadquarterWhole = sysSetSrv.GetSystemValByVarId("hq_wholesale", "0");
            var retExp = new List<Expression<Func<t_wm_sheet_master, bool>>>();

            if (data["beginDate"] != null)
            {
                var bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate.HasValue)
                    retExp.Add(m => m.oper_date >= bDate);
            }
            if (data["endDate"] != null)
            {
                var eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate.HasValue)
                {
                    // Moves the end date to 23:59:59 of the same day, so sheets from anywhere in
                    // the last selected day still pass the <= test.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    retExp.Add(m => m.oper_date <= eDate);
                }
            }
            if (data["memo"] != null)
            {
                var memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                    retExp.Add(m => m.memo.Contains(memo));
            }
            if (data["sheetNo"] != null)
            {
                var sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                    retExp.Add(m => m.sheet_no.Contains(sheetNo));
            }
            if (data["operId"] != null)
            {
                var operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                    retExp.Add(m => m.oper_id == operId);
            }
            if (data["approved"] != null)
            {
                // Upper-casing makes the match case-insensitive: "all" adds no filter, "true"
                // keeps sheets with approve_flag "1", and any other value keeps the rest.
                var approved = data["approved"].ToObject<string>().ToUpper();
                if (approved != "ALL")
                {
                    if (approved == "TRUE")
                        retExp.Add(m => m.approve_flag == "1");
                    else
                        retExp.Add(m => m.approve_flag != "1");
                }
            }

            // Operator "1001" gets no branch restriction at all; every other operator gets exactly
            // one of the four branch rules below.
            if (CurrentOperId != "1001")
            {
                #region 当前登录人可见的门店
                //区域登录及门店登录查找权限控制
                EvmetorRepository db = new EvmetorRepository();
                // lstParent holds the branch numbers whose first four characters equal the number
                // of a branch with trade_type "1"; when the current branch has trade type "1",
                // only those starting with the current branch number are kept.
                var select_query = from a in db.t_bd_branch_info
                                   join b in db.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                                   where a.trade_type == "1"
                                   select b.branch_no;
                if (CurrentBranchTradeType == "1")
                {
                    select_query = select_query.Where(a => a.StartsWith(CurrentBranchNo));
                }
                // Both lists start empty, so when no rows match, Contains is false for every sheet
                // rather than throwing.
                var lstParent = new List<string>();
                if (select_query.Any())
                {
                    lstParent = select_query.ToList();
                }
                var lstChild = new List<string>();
                // lstChild holds every branch number whose first four characters equal a branch
                // with trade_type other than "5" whose branch_header is in lstParent.
                var select_query2 = from a in db.t_bd_branch_info
                                    where
                                        a.trade_type != "5" && lstParent.Contains(a.branch_header)
                                    select a.branch_no;
                var select_query3 = from a in select_query2
                                    join b in db.t_bd_branch_info on a equals b.branch_no.Substring(0, 4)
                                    select b.branch_no;
                if (select_query3.Any())
                {
                    lstChild = select_query3.ToList();
                }
                #endregion

                // Area login: only sheets whose branch prefix is among the operator's granted
                // branches, minus those that belong to child branches without also being parent
                // branches.
                if (IsAreaLogin)
                {
                    #region 区域登录用户可见的单据
                    //获取区域或门店的权限
                    var operGrantService = new OperGrantService();
                    // The grant lookup uses the current operator, branch, login kind and area
                    // number; GrantBranchNoList gives four-character branch prefixes to compare
                    // with branch_no.Substring(0, 4).
                    var currGrantBra = operGrantService.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    var grantBraList = currGrantBra.GrantBranchNoList();
                    //区域登录查找权限控制，其它登录，看到自己门店和下级门店单据
                    retExp.Add(e => grantBraList.Contains(e.branch_no.Substring(0, 4)));
                    retExp.Add(e => !(lstChild.Contains(e.branch_no) && !lstParent.Contains(e.branch_no)));
                }
                else if (CurrentBranchNo == "0000" && isHeadquarterWhole == "1")
                {
                    // 加盟总店登录时看到上下游的
                    retExp.Add(e => !(lstChild.Contains(e.branch_no) && !lstParent.Contains(e.branch_no)));
                }
                else if (CurrentBranchTradeType == "1" && isHeadquarterWhole == "1")
                {
                    // 加盟总店登录时看到上下游的, 能建总店->加盟店
                    retExp.Add(e => lstChild.Contains(e.branch_no) || lstParent.Contains(e.branch_no));
                }
                else
                {
                    // Any other login sees sheets whose branch_flag starts with its own branch,
                    // plus approved sheets addressed to its branch that were made elsewhere,
                    // judged by the four characters after the first two of sheet_no.
                    retExp.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo
                        || (m.sheet_no.Substring(2, 4) != CurrentBranchNo && m.branch_no.Substring(0, 4) == CurrentBranchNo && m.approve_flag == "1"));
                }
                #endregion
            }

            // Added unconditionally, so every SO list query is limited to trans_no "SO", whatever
            // the other filters were.
            retExp.Add(e => e.trans_no == "SO");

            if (data["customerNo"] != null)
            {
                var customerNo = data["customerNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(customerNo))
                    retExp.Add(m => m.supcust_no == customerNo);
            }

            // Only a value that parses as a decimal above zero filters; sheets with a null
            // sheet_amt are then excluded. For "500" only sheets with sheet_amt greater than 500
            // remain, while "0", "-3" or "abc" add nothing.
            if (data["sheetAmt"] != null)
            {
                var sheetAmt = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = 0;
                if (decimal.TryParse(sheetAmt, out sheetAmtm) && sheetAmtm > 0)
                    retExp.Add(e => e.sheet_amt != null && e.sheet_amt > sheetAmtm);
            }

            return retExp;
        }

        /// <summary>
        /// 根据传入的明细表构造出前台可识别的动态列，用作生成excel，打印
        /// </summary>
        /// <param name="table">从存储过程查询出的DataTable</param>
        /// <returns>生成好动态列的table</returns>
        public override System.Data.DataTable RebuildTable(System.Data.DataTable table)
        {
            // Runs only when the table has no item_name column yet, so calling it again on the
            // same table changes nothing.
            if (!table.Columns.Contains("item_name"))
            {
                table.Columns.Add(new DataColumn()
                {
                    Caption = "品名",
                    ColumnName = "item_name",
                    DefaultValue = ""
                });
                // Ordinal 1 makes the new name column the second column, right after the first.
                table.Columns["item_name"].SetOrdinal(1);

                var db = new EvmetorRepository();
                // Caches names by trimmed item number, so each distinct item is read from the
                // database once; ten rows of the same item cost one query. A missing item gets an
                // empty name.
                Dictionary<string, string> dicItemNoName = new Dictionary<string, string>();
                foreach (DataRow dr in table.Rows)
                {
                    var item_no = dr["item_no"].ToString().Trim();
                    if (!dicItemNoName.ContainsKey(item_no))
                    {
                        var select_query = from m in db.t_bd_item_info
                                           where m.item_no == item_no
                                           select m.item_name;
                        var itemName = (select_query.FirstOrDefault() ?? "").Trim();
                        dicItemNoName.Add(item_no, itemName);
                        dr["item_name"] = itemName;
                    }
                    else
                    {
                        dr["item_name"] = dicItemNoName[item_no].Trim();
                    }
                }
            }
            return table;
        }

        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // The "SOGrid" grid flag is filled in only when the caller sent none; a value the
            // client supplies is kept.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "SOGrid");
            }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// Drops package_ratio and turns audit_status codes into text before the base applies its
        /// own column filtering.
        /// </summary>
        protected override void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
            if (dt.Columns.Contains("package_ratio"))
            {
                dt.Columns.Remove("package_ratio");
            }
            if (dt.Columns.Contains("audit_status"))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Codes "1" to "4" get their own labels, and every other value, including
                    // empty or DBNull, gets the fifth label.
                    if (dr["audit_status"].ToString() == "1")
                    {
                        dr["audit_status"] = "已审批";
                    }
                    else if (dr["audit_status"].ToString() == "2")
                    {
                        dr["audit_status"] = "不批准";
                    }
                    else if (dr["audit_status"].ToString() == "3")
                    {
                        dr["audit_status"] = "待审批";
                    }
                    else if (dr["audit_status"].ToString() == "4")
                    {
                        dr["audit_status"] = "审批中";
                    }
                    else
                    {
                        dr["audit_status"] = "无需审批";
                    }
                }
            }

            base.FilterExportCols(data, sheetNo, dt);
        }

        /// <summary>
        /// 查询单据编号列表
        /// </summary>
        /// <param name="param">rows:每页记录数、page:页号，sort:排序依据、order:asc or desc, query:查询关键词</param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            // total is filled by the service call through ref or out and copied to the response at
            // the end; it stays 0 when validation fails or an exception is caught.
            int total = 0;
            var retDTO = new GridResponseDTO<object>();
            string isHeadquarterWhole = sysSetSrv.GetSystemValByVarId("hq_wholesale", "0");
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                // rows and page must both be present, but they are read as nullable ints, so an
                // explicit JSON null still reaches the service.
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
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "sheet_no";
                var order = data["order"] != null ? data["order"].ToObject<string>() : "desc";

                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var branch_no = data["branch_no"] == null ? "" : data["branch_no"].ToObject<string>();
                var sheetType = data["sheetType"] == null ? "" : data["sheetType"].ToObject<string>();
                // Hyphens are removed only from queries that start with "SS", so "SS-0001" is
                // searched as "SS0001".
                if (query.IndexOf("SS") == 0)
                {
                    query = query.Replace("-", "");
                }

                var allStatus = false;
                if (data["allStatus"] != null && data["allStatus"].ToObject<bool>())
                {
                    allStatus = true;
                }


                var supplyNo = "";
                if(data["supplyNo"] != null)
                {
                    supplyNo = data["supplyNo"].ToObject<string>();
                }

                var whereExp = new List<Expression<Func<t_wm_sheet_master, bool>>>();
                //查询权限控制
                whereExp.Add(CreateGrantBranchForVoucher());
                // An empty branch_no means the caller's own branch; otherwise only its first four
                // characters are used, so a branch_no shorter than four characters throws and ends
                // in the catch block.
                if (branch_no == string.Empty)
                {
                    branch_no = CurrentBranchNo;
                }
                else
                {
                    branch_no = branch_no.Substring(0, 4);
                }
                // sheet_no only has to contain the query text, so partial numbers match anywhere
                // in the number.
                if (!string.IsNullOrEmpty(query))
                    whereExp.Add(t => t.sheet_no.Contains(query));

                //区域登录及门店登录查找权限控制
                if (!IsAreaLogin)
                {
                    // Same parent and child branch lists as in CreateWhereExpression, built only
                    // for a trade-type "1" branch with hq_wholesale "1".
                    if (CurrentBranchTradeType == "1" && isHeadquarterWhole == "1")
                    {
                        #region 当前登录人可见的门店
                        EvmetorRepository db = new EvmetorRepository();
                        var select_query = from a in db.t_bd_branch_info
                                           join b in db.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                                           where a.trade_type == "1"
                                           select b.branch_no;
                        if (CurrentBranchTradeType == "1")
                        {
                            select_query = select_query.Where(a => a.StartsWith(CurrentBranchNo));
                        }
                        var lstParent = new List<string>();
                        if (select_query.Any())
                        {
                            lstParent = select_query.ToList();
                        }
                        var lstChild = new List<string>();
                        var select_query2 = from a in db.t_bd_branch_info
                                            where
                                                a.trade_type != "5" && lstParent.Contains(a.branch_header)
                                            select a.branch_no;
                        var select_query3 = from a in select_query2
                                            join b in db.t_bd_branch_info on a equals b.branch_no.Substring(0, 4)
                                            select b.branch_no;
                        if (select_query3.Any())
                        {
                            lstChild = select_query3.ToList();
                        }
                        #endregion

                        //总部登录及其下级门店才能看到他们自己的单据
                        whereExp.Add(e => lstChild.Contains(e.branch_no) || lstParent.Contains(e.branch_no));
                    }
                    else if (CurrentBranchNo == "0000")
                    {
                        // Branch "0000" is limited to the selected branch prefix only when
                        // hq_wholesale is not "1"; with it set, "0000" sees every branch the grant
                        // filter allows.
                        if (isHeadquarterWhole != "1")
                        {
                            whereExp.Add(t => t.branch_no.Trim().StartsWith(branch_no.Trim()));
                        }
                    }
                    else
                    {
                        //不同登录，看到自己门店、本级门店+订货转销售单据，及其下级门店单据
                        whereExp.Add(t => t.branch_no.Trim().StartsWith(branch_no.Trim()));
                    }
                }



                // Keeps only sheets whose valid_date is later than exactly 24 hours before now, so
                // sheets that expired earlier never reach the picker.
                var validDate = DateTime.Now.AddDays(-1);
                whereExp.Add(t => t.valid_date > validDate);

                // Unless allStatus is true, only order_status "0" or "1" is listed.
                if (!allStatus)
                {
                    whereExp.Add(t => t.order_status == "0" || t.order_status == "1");
                }

                if (!string.IsNullOrEmpty(supplyNo))
                {
                    whereExp.Add(t => t.supcust_no == supplyNo);
                }

                // For a WO request the query text, branch prefix and paging go straight to
                // QuerySheetNoListForWO with total passed by ref; the filters built in whereExp
                // are not passed to it.
                if (sheetType == "WO")
                {
                    var transNo = "SS";
                    var resultList = SOSRV.QuerySheetNoListForWO(transNo, CurrentBranchTradeType, query.Trim(), branch_no.Trim(), page, rows, ref total);
                    if (resultList != null && resultList.Count > 0)
                    {
                        retDTO.rows.AddRange(resultList);
                    }
                }
                else
                {

                    #region BRANCH NO FILTER
                    // For the non-WO path, the same prefix rule as above is added again, with the
                    // same "0000" and hq_wholesale exception, before the general query runs.
                    if (CurrentBranchNo == "0000")
                    {
                        if (isHeadquarterWhole != "1")
                        {
                            whereExp.Add(t => t.branch_no.Trim().StartsWith(branch_no.Trim()));
                        }
                    }
                    else
                    {
                        whereExp.Add(t => t.branch_no.Trim().StartsWith(branch_no.Trim()));
                    }
                    #endregion

                    // Sort defaults to "sheet_no" and order to "desc", so with no sort sent the
                    // newest-looking numbers come first.
                    var asc = order == "asc";
                    var transNo = "SS";
                    var resultList = SOSRV.QuerySheetNoList(transNo, CurrentBranchTradeType, whereExp, sort, asc, page, rows, out total);
                    if (resultList != null && resultList.Count > 0)
                    {
                        retDTO.rows.AddRange(resultList);
                    }
                }
                retDTO.total = total;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
            }
            return retDTO;
        }

        public override QueryListResponseDTO<SODetailDTO> ImportVoucherOrderDetails([FromBody]JObject data)
        {
            var retDTO = new QueryListResponseDTO<SODetailDTO>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["voucherNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "voucherNo");
                    return retDTO;
                }
                if (data["gridPattern"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "gridPattern");
                    return retDTO;
                }
                string branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }
                var gridPatternStr = data["gridPattern"].ToObject<string>();

                GridPattern gridPattern;
                // Enum.TryParse is case-sensitive here, so the grid pattern text must match a
                // GridPattern member name exactly.
                if (!Enum.TryParse<GridPattern>(gridPatternStr, out gridPattern))
                {
                    retDTO.success = false;
                    retDTO.message = string.Format("gridPattern类型无效！");
                    return retDTO;
                }
                var voucher_no = data["voucherNo"].ToObject<string>();
                var sheetType = data["sheetType"].ToObject<string>();
                int total;
                var detailsDTO = new List<SODetailDTO>();
                // Without a branchNo the service overload that takes no branch is used; with one,
                // the branch is passed on.
                if (String.IsNullOrEmpty(branchNo))
                {
                    detailsDTO = this.SOSRV.ImportVoucherOrderDetails(voucher_no, sheetType, null, null, out total);
                }
                else
                {
                    detailsDTO = this.SOSRV.ImportVoucherOrderDetails(voucher_no, sheetType, branchNo, null, null, out total);
                }

                // Reshapes the imported details to the requested grid pattern before they are
                // returned; an empty result gives an empty data list with no error.
                detailsDTO = CovertDetailDTOsForGridPattern(detailsDTO, gridPatternStr, false);
                if (detailsDTO.Count > 0)
                {
                    retDTO.data.AddRange(detailsDTO);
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

        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // The base settings go in first; JObject.Add throws if a property name already exists,
            // so these keys must not also be added by the base.
            base.BuildSubOrderSystemSetting(setting);

            setting.Add(new JProperty("soBySS", this.SOSRV.SOBySS));
            setting.Add(new JProperty("promptPriceBelowCost", this.SOSRV.PromptPriceBelowCost));
            setting.Add(new JProperty("payAfterApprove", this.SOSRV.PayAfterApprove));
            setting.Add(new JProperty("payValidDay", this.SOSRV.PayValidDay));
            setting.Add(new JProperty("autoCalcPrice", this.SOSRV.AutoCalcPrice));
            setting.Add(new JProperty("soDisplayPresale", this.SOSRV.SODisplayPresale));
            // 设置是否开启单据审核
            var auditSet = new AuditBaseSetAppService();
            // Reports whether sheet auditing is switched on for the "SO" sheet type.
            setting.Add(new JProperty("isOpenAuditGrant", auditSet.GetAuGrantBySheetId("SO")));
            setting.Add(new JProperty("vipManageByArea", this.SOSRV.VipManageByArea));
            setting.Add(new JProperty("iswmusevip", this.SOSRV.Iswmusevip));
            
        }

        /// <summary>
        /// 实际付款（审批后用）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<object> PayAfterApprove([FromBody]JObject data)
        {
            var retDTO = new QueryOneResponseDTO<object>();
            try
            {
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

                var sheetNo = data["sheet_no"].ToObject<string>();
                var payType = data["pay_type"].ToObject<string>();
                // pay_money is sent as text and parsed with decimal.Parse, so a non-numeric value
                // throws and ends in the catch block, which sets data to 0.
                var payMoney = decimal.Parse(data["pay_money"].ToObject<string>());
                var operId = CurrentOperId;
                string errorMsg = string.Empty;
                decimal refundMoney = 0;

                // The service reports failure through its return value and errorMsg, and the
                // refund amount through the out parameter.
                if (SOSRV.PayMoneyAfterApprove(sheetNo, payType, payMoney, operId, ref errorMsg, out refundMoney))
                {
                    retDTO.success = true;
                    // On success the client gets the refund amount together with a fresh read of
                    // the sheet master, so it sees the master as stored after the payment.
                    retDTO.data = new { refundMoney = refundMoney, master = this.SOSRV.GetMaster(sheetNo) };
                }
                else
                {
                    retDTO.success = false;
                    retDTO.message = errorMsg;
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
        /// 查询客户授信余额是否大于零
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<bool> IsNotForzenMoney([FromBody]JObject data)
        {
            var retDTO = new QueryOneResponseDTO<bool>();
            try
            {
                if (data["supcust_no"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "supcust_no");
                    return retDTO;
                }
                if (data["isSupply"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "isSupply");
                    return retDTO;
                }

                var custNo = data["supcust_no"].ToObject<string>();
                var IsSupply = data["isSupply"].ToObject<bool>();

                retDTO.success = true;
                // The lookup is made with the customer number and the isSupply flag as sent by the
                // client.
                retDTO.data = new MMAppService().isNotFrozenMoney(custNo, IsSupply);
                return retDTO;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                retDTO.data = false;
                return retDTO;
            }
        }

        [HttpPost]
        public QueryListResponseDTO<PresellHelp> GetPreSell([FromBody]JObject data)
        {
            var retDTO = new QueryListResponseDTO<PresellHelp>();
            try
            {
                if (data["branch"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "branch");
                    return retDTO;
                }

                if (data["itemNos"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "itemNos");
                    return retDTO;
                }
                if (data["pattern"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "pattern");
                    return retDTO;
                }
                var branch = data["branch"].ToObject<string>();
                var pattern = data["pattern"].ToObject<string>();
                // itemNos must be a JSON array of strings; the presale lookup uses the branch and
                // grid pattern given.
                var itemNos = data["itemNos"].ToObject<List<string>>();

                retDTO.success = true;
                retDTO.data = this.SOSRV.GetPresellItems(branch, itemNos, pattern);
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
        public override QueryOneResponseDTO<SODetailDTO> ScanInsert([FromBody]JObject data)
        {
            var retDTO = new QueryOneResponseDTO<SODetailDTO>();
            try
            {
                if (data["branchNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "branchNo");
                    return retDTO;
                }
                // The base performs the scan and builds the detail; presale quantity is added
                // afterwards only when the SO presale display setting is on and a detail came
                // back.
                retDTO = base.ScanInsert(data);
                if (this.SOSRV.SODisplayPresale && retDTO.data != null)
                {
                    var branchNo = data["branchNo"].ToObject<string>();
                    var itemNos = new List<string>();
                    var pattern = data["gridPattern"].ToObject<string>();
                    // For the V_BarCode grid pattern the presale lookup uses the scanned barcode;
                    // every other pattern uses the item number.
                    if (pattern == GridPattern.V_BarCode.ToString())
                    {
                        var item_barcode = retDTO.data.item_barcode;
                        itemNos.Add(item_barcode);
                    }
                    else
                    {
                        var itemNo = retDTO.data.item_no;
                        itemNos.Add(itemNo);

                    }
                    var resultPre = this.SOSRV.GetPresellItems(branchNo, itemNos, pattern);
                    // Only the first row of the lookup is used, since exactly one key was sent.
                    retDTO.data.presell_qty = resultPre[0].presell_qty;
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
        public QueryOneResponseDTO<t_bd_supcust_info> QueryCustomer([FromBody]JObject data)
        {
            var retDTO = new QueryOneResponseDTO<t_bd_supcust_info>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["supcust_no"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "supcust_no");
                    return retDTO;
                }
                ICustomerService cusSrv = new CustomerService();
                var cusNo = data["supcust_no"].ToObject<string>();

                retDTO.data = cusSrv.GetCustomer(cusNo);
                return retDTO;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                retDTO.data = null;
                return retDTO;
            }
        }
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

                #region Serve Side Paging...
                // A request for page "2" returns the still-empty response at once without
                // querying.
                if (data["page"] != null && data["page"].ToString() == "2")
                {
                    return retDTO;
                }
                #endregion

                int? rows = data["rows"] != null ? data["rows"].ToObject<int?>() : null;
                int? page = data["page"] != null ? data["page"].ToObject<int?>() : null;
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // loadAll clears rows and page, so the service is asked for the whole list.
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }

                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int total = 0;
                var resultList = new CardTypeAppService().QueryCardTypes(clsNo, query, this.IsAreaLogin, this.CurrentAreaNo,this.CurrentBranchNo, page, rows, out total);
                if (data["pid"] != null)
                {
                    var pid = data["pid"].ToObject<string>();
                    // The pid filter is applied in memory after the service query, comparing
                    // trimmed values.
                    resultList = resultList.Where(t => t.pid.Trim() == pid.Trim()).ToList();
                }
                // With loadAll the total is recounted after the pid filter; otherwise the total
                // reported by the service is kept.
                if (loadAll)
                {
                    total = resultList.Count;
                }
                retDTO.total = total;
                if (resultList != null && resultList.Count > 0)
                {
                    retDTO.rows.AddRange(resultList);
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
        /// <summary>
        /// 还原DetailDTO,非基础数据都会丢失（生单的情况）
        /// </summary>
        /// <param name="item"></param>
        protected override void ResumDetailDTO(ref SODetailDTO item)
        {
            // Prices are treated as tax-inclusive and nulls count as 0. For valid_price 10,
            // real_qty 3 and tax 0.13: sub_amt 30, tax_amt 30 × 0.13 / 1.13 ≈ 3.45 and
            // untaxed_income 30 / 1.13 ≈ 26.55, which add back up to 30.
            item.sub_amt = (item.valid_price ?? 0) * (item.real_qty ?? 0);
            item.tax_amt = (item.sub_amt ?? 0) * (item.tax ?? 0) / (1 + (item.tax ?? 0));
            item.sale_amt = (item.sale_price ?? 0) * (item.real_qty ?? 0);
            item.orgi_amt = (item.orgi_price ?? 0) * (item.real_qty ?? 0);
            item.cost_amt = (item.cost_price ?? 0) * (item.real_qty ?? 0);
            item.untaxed_income = (item.sub_amt ?? 0) / (1 + (item.tax ?? 0));
        }


        [HttpPost]
        public QueryListResponseDTO<SODetailDTO> CompletePriceInfoNotByImport([FromBody]JObject data)
        {
            var retDTO = new QueryListResponseDTO<SODetailDTO>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["branchNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "branchNo");
                    return retDTO;
                }

                if (data["itemNos"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "itemNos");
                    return retDTO;
                }

                var branchNo = data["branchNo"].ToObject<string>();
                // itemNos is read by parsing the token's JSON text, so it has to be an array of
                // strings.
                var itemNos = JsonConvert.DeserializeObject<List<string>>(data["itemNos"].ToString());
                // The whole request body is turned into the query parameter dictionary that the
                // price service reads.
                var queryDic = CreateQueryParamDic(data);

                var result = CompletePriceInfoNotByImport(branchNo, CurrentOperId, CurrentBranchNo, queryDic, itemNos);
                // data is assigned only when at least one item came back; for an empty list it
                // keeps the value the response type starts with.
                if (result.Count > 0)
                    retDTO.data = result;

                return retDTO;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }

        /// <summary>
        /// Same steps as CompleteItemsValidPriceInfo: one stub detail per item number, priced in
        /// place by the service, in input order with duplicates kept.
        /// </summary>
        protected List<SODetailDTO> CompletePriceInfoNotByImport(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<SODetailDTO> retDTO = new List<SODetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new SODetailDTO() { item_no = p }));
            this.SOSRV.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        [HttpPost]
        public override GridResponseDTO<SOItemDTO> LoadSelectItems([System.Web.Http.FromBodyAttribute]JObject data)
        {
            var retDTO = new GridResponseDTO<SOItemDTO>();
            // Sets or overwrites the "Controller" key with "SO" before the base loads the items,
            // replacing any value the client sent.
            data["Controller"] = "SO";
            retDTO = base.LoadSelectItems(data);
            return retDTO;
        }

    }
}
