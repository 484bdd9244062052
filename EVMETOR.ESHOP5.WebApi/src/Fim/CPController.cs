/*
 * Serves the HTTP API for one kind of payment sheet, whose master rows carry a supplier, an
 * approval flag, a branch and an amount. It builds on the generic sheet controller. Two branch
 * lookups read from CommonAppService and add a made-up "ALL" branch. The query hooks turn request
 * JSON into filter and sort expressions for the base grid query; these filters narrow sheets to
 * suppliers granted to the caller's branch group. The export path runs those hooks, fetches the
 * rows, reorders and formats the columns, drops and renames them, and then writes Excel. Each
 * endpoint catches exceptions and reports them as success=false with the message, so it does not
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.WebApi.Fim {
    /// <summary>
    /// The five type arguments tie the base controller to the DTOs used for master, detail and list
    /// rows, and to the master and detail entities that the where expressions are built against.
    /// </summary>
    public class CPController : BaseSheetController<CPMasterDTO, CPDetailDTO, CPOrderDTO, t_fm_recpay_gx_master, t_fm_recpay_detail> {
        /// <summary>
        /// Used only by the two branch lookup endpoints; the sheet work goes through CPAS.
        /// </summary>
        private CommonAppService ComAS;
        public CPController()
            : base(new CPAppService()) {
            ComAS = new CommonAppService();
        }
        /// <summary>
        /// Typed view of the service given to the base constructor. The cast works as long as
        /// BaseAS is that CPAppService instance.
        /// </summary>
        protected CPAppService CPAS {
            get { return (CPAppService)BaseAS; }
        }
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data) {
            var result = new QueryOneResponseDTO<BranchDTO>();
            try {
                if (data == null) {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // The keys id and clsNo must be present, even as empty values; a missing key fails
                // before any lookup runs.
                if (data["id"] == null) {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }
                if (data["clsNo"] == null) {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }
                var id = data["id"].ToObject<string>();
                if (String.IsNullOrEmpty(id.Trim())) {
                    result.success = false;
                    result.message = string.Format("请输入分店编码！", id);
                    return result;
                }
                //如果查询所有分店，马上返回不要查表
                if (id == "ALL") {
                    result.data = new BranchDTO {
                        id = "ALL",
                        name = "所有分店",
                        man = "",
                        tel = "",
                        apply_branch_no = "",
                        apply_branch_name = ""
                    };
                    result.count = 1;
                    return result;
                }
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var branchHeader = GlobalContext.Gvar.BranchHeader;
                var paramDict = new Dictionary<string, JToken>{
                    {"chainStoreType", data["chainStoreType"] == null ? "0": data["chainStoreType"].ToObject<string>() },
                    {"CurrentOperId", JToken.FromObject(CurrentOperId) },
                    {"CurrentBranchNo", JToken.FromObject(CurrentBranchNo) },
                    {"CurrentAreaNo", JToken.FromObject(CurrentAreaNo) },
                    { "IsAreaLogin", JToken.FromObject(IsAreaLogin) },
                    { "CurrentBranchTradeType", JToken.FromObject(CurrentBranchTradeType) },
                    { "BranchHeader", JToken.FromObject(branchHeader) }
                };
                //分店供应商
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();
                // The filters from the request and the caller's session (branch, area, operator,
                // trade type) are passed on positionally. Two fixed arguments are added after
                // them.
                var list = ComAS.QueryBranchById(id, CurrentBranchTradeType, tradeType, filterTradeType, clsNo, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, CurrentOperId, chainStoreType,"0","");
                // When several branches match, data is left null but count holds the number found.
                // Callers can tell an ambiguous id (count above 1) from a missing one (count 0,
                // with the not-found message).
                if (list != null && list.Count > 0) {
                    if (list.Count > 1) {
                        result.data = null;
                        result.count = list.Count;
                    }
                    else {
                        result.data = list[0];
                        result.count = list.Count;
                    }
                }
                else {
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("分店【{0}】不存在！", id);
                }
                return result;
            }
            catch (Exception ex) {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data) {
            var result = new GridResponseDTO<BranchDTO>();
            try {
                if (data == null) {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // rows and page are required keys even when loadAll is set; in that case their
                // values are thrown away below.
                if (data["rows"] == null) {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "rows");
                    return result;
                }
                if (data["page"] == null) {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "page");
                    return result;
                }
                if (data["clsNo"] == null) {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // With loadAll, both paging values become null, so the service is asked for every
                // matching branch.
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var totalRow = 0;
                //查询所有分店时需要返回总记录数，故不能传PAGE参数 
                var branchHeader = GlobalContext.Gvar.BranchHeader;
                var paramDict = new Dictionary<string, JToken>{
                    {"chainStoreType", data["chainStoreType"] == null ? "0": data["chainStoreType"].ToObject<string>() },
                    {"CurrentOperId", JToken.FromObject(CurrentOperId) },
                    {"CurrentBranchNo", JToken.FromObject(CurrentBranchNo) },
                    {"CurrentAreaNo", JToken.FromObject(CurrentAreaNo) },
                    { "IsAreaLogin", JToken.FromObject(IsAreaLogin) },
                    { "CurrentBranchTradeType", JToken.FromObject(CurrentBranchTradeType) },
                    { "BranchHeader", JToken.FromObject(branchHeader) }
                };
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();

                var list = ComAS.QueryBranches(CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin,CurrentAreaNo,clsNo,
                                               tradeType, filterTradeType, query, page, rows, out totalRow,CurrentOperId, chainStoreType,"0","");
                // With loadAll the service's total is replaced by the number of rows actually
                // returned, which keeps total in line with rows.
                if (loadAll) {
                    totalRow = list.Count;
                }
                if (list != null && list.Count > 0) {
                    result.rows.AddRange(list);
                }
                // The "ALL" entry is always put first, even when no branch matched. Example: a
                // page of 10 from 35 matches returns 11 rows with total 36; no matches returns
                // just "ALL" with total 1.
                result.rows.Insert(0, new BranchDTO {
                    id = "ALL",
                    name = "所有分店",
                    man = "",
                    tel = "",
                    apply_branch_no = "",
                    apply_branch_name = ""
                });
                result.total = totalRow + 1;
                return result;
            }
            catch (Exception ex) {
                result.success = false;
                result.message = ex.Message;
                return result;
            }

        }
        /// <summary>
        /// Adds filters from the request to the base list. Each added expression is a separate
        /// predicate, and blank or unparseable values add nothing.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_gx_master, bool>>> CreateWhereExpression(JObject data) {
            var exprList = base.CreateWhereExpression(data);
            if (data["supplyNo"] != null) {
                var supplyNo = data["supplyNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(supplyNo)) {
                    exprList.Add(m => m.sup_no == supplyNo);
                }
            }
            if (data["approved"] != null) {
                // Compared after ToUpper, so "true" and "True" both mean approved. "ALL" adds no
                // filter, and any other text keeps sheets whose approve_flag is not "1".
                var approved = data["approved"].ToObject<string>().ToUpper();
                if (approved != "ALL") {
                    if (approved == "TRUE") exprList.Add(x => x.approve_flag == "1");
                    else exprList.Add(x => x.approve_flag != "1");
                }
            }
            if (data["branchNo"] != null) {
                var branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo)) {
                    // A branch filter also keeps sheets stored under the branch "ALL", so sheets
                    // made for all branches show up in every branch's query.
                    exprList.Add(m => (m.branch_no == branchNo) || (m.branch_no == "ALL"));//[20131016]增加分店ALL允许查询
                }
            }
            if (data["sheetAmt"] != null) {
                var sheetamt = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = 0.0M;
                // Strictly greater than. With sheetAmt "100", an amount of 100.01 is kept and 100
                // is dropped; rows with a null amount are dropped as well.
                if (decimal.TryParse(sheetamt, out sheetAmtm)) {
                    exprList.Add(e => e.sheet_amt != null && (decimal)e.sheet_amt > sheetAmtm);
                }
            }
            // Operator 1001 skips this block. Every other operator only sees sheets whose supplier
            // belongs to the current branch's group.
            if (CurrentOperId != "1001")
            {
                var repository = new EvmetorRepository();
                var curBranchInfo =
                    repository.t_bd_branch_info.Where(x => x.branch_no == CurrentBranchNo).FirstOrDefault();
                var supcusts = repository.t_bd_supcust_info;
                List<string> lstSupcust = new List<string>();
                if (curBranchInfo !=null)
                {
                    // The grant key is chosen as follows: trade_type "1" uses the branch's own
                    // number; otherwise a branch_header other than "0000" uses that header;
                    // otherwise "0000". For example, trade_type "0" with header "A01" gives
                    // suppliers granted to "A01".
                    if (curBranchInfo.trade_type == "1" || curBranchInfo.branch_header != "0000")
                    {
                        var _branchHeader = (curBranchInfo.trade_type=="1")?curBranchInfo.branch_no: curBranchInfo.branch_header;
                        lstSupcust =
                            supcusts.Where(x => x.branch_grant == _branchHeader && x.supcust_flag == "S").Select(x => x.supcust_no).DefaultIfEmpty("").ToList();
                    }
                    else
                    {
                        
                        lstSupcust =
                            supcusts.Where(x => x.branch_grant == "0000" && x.supcust_flag == "S").Select(x => x.supcust_no).DefaultIfEmpty("").ToList();
                    }
                }

                // If the current branch is not found, the list stays empty and this predicate
                // excludes every sheet.
                exprList.Add(x=>lstSupcust.Contains(x.sup_no));
            }
            // A further supplier restriction from the base class is applied only when it returns
            // at least one number.
            var supplierNo = SupermarketWhereExpression();
            if (supplierNo != null && supplierNo.Count > 0) {
                exprList.Add(f => supplierNo.Contains(f.sup_no));
            }

            return exprList;
        }
        protected override System.Linq.Expressions.Expression<Func<CPOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc) {
            Expression<Func<CPOrderDTO, object>> lambda = null;
            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Ascending only when order is exactly "asc"; any other value, including a missing
            // one, sorts descending.
            asc = order == "asc";
            if (!string.IsNullOrEmpty(sort)) {
                switch (sort) {
                    case "sheet_no":
                        lambda = e => e.sheet_no;
                        break;
                    case "approved":
                        lambda = (e) => new { e.approved };
                        break;
                    case "oper_name":
                        lambda = (e) => e.oper_name;
                        break;
                    case "sup_name":
                        lambda = (e) => e.sup_name;
                        break;
                    case "confirm_manName":
                        lambda = (e) => new { e.confirm_manName };
                        break;
                    case "oper_date":
                        lambda = (e) => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        lambda = (e) => new { e.sheet_amt };
                        break;
                    case "memo":
                        lambda = (e) => new { e.memo };
                        break;
                    // An unknown sort name leaves lambda null, and the sort order is then left to
                    // the caller.
                    default:
                        break;
                }
            }
            return lambda;
        }
        [HttpPost]
        public GridResponseDTO<CPDetailDTO> GetCPDTOBySelectedSupcustNo([FromBody] JObject obj) {
            var result = new GridResponseDTO<CPDetailDTO>();
            try {
                if (obj == null) {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "obj");
                    return result;
                }
                if (obj["supcustNo"] == null) {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "supcustNo");
                    return result;
                }
                if (obj["branchNo"] == null) {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "branchNo");
                    return result;
                }
                // Both keys were checked above, so the fallbacks to "" never take effect here.
                var supcustNo = obj["supcustNo"] != null ? obj["supcustNo"].ToObject<string>() : "";
                var branchNo = obj["branchNo"] != null ? obj["branchNo"].ToObject<string>() : "";
                DateTime? beginDate = null;
                DateTime? endDate = null;
                if (obj["beginDate"] != null) {
                    var bd = obj["beginDate"].ToString();
                    DateTime fromDate;
                    // A date that fails to parse is ignored and that side of the range stays null,
                    // so a bad date widens the query and does not fail the request.
                    if (DateTime.TryParse(bd, out fromDate)) { beginDate = fromDate; }
                }
                if (obj["endDate"] != null) {
                    var ed = obj["endDate"].ToString();
                    DateTime toDate;
                    if (DateTime.TryParse(ed, out toDate)) { endDate = toDate; }
                }
                string messge = string.Empty;
                // The service reports problems through the ref message. A non-empty message marks
                // the response as failed, yet any rows it returned are still sent back.
                var list = CPAS.GetCPDTOBySelectedSupcustNo(supcustNo, branchNo, beginDate, endDate, ref messge);
                result.rows.AddRange(list);
                // total is the count of all rows returned, because this endpoint does no paging.
                result.total = list.Count;//包括超市业主查出 所有分店下的 供应商数据
                if (!string.IsNullOrEmpty(messge)) {
                    result.success = false;
                } else {
                    result.success = true;
                }
                result.message = messge;
                return result;
            }
            catch (Exception ex) {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        protected override void BuildSubOrderSystemSetting(JObject setting) {
            // The base settings are added first; these keys then add the sheet service's print,
            // save and approval options for the client.
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));
            setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));
            // Read from the system setting cp_detail_group, with "0" used when it is not
            // configured.
            setting.Add(new JProperty("detailGroup", _sheetAS.GetSystemValByVarId("cp_detail_group", "0")));
        }

        /// <summary>
        /// 导出查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual ExportResponseDTO ExportQuery([FromBody] JObject data) {
            var result = new ExportResponseDTO();
            try {
                if (data == null) {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["gridFlag"] == null) {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "gridFlag");
                    return result;
                }
                var tableName = string.Empty;
                var fileName = string.Empty;
                var gridFlag = data["gridFlag"].ToObject<string>();
                // The same filter and sort hooks as the grid query are used, so the export matches
                // what the user searched for.
                var whereExprList = CreateWhereExpression(data);
                bool asc;
                var orderExpr = CreateOrderByExpression(data, out asc);
                int rowCount;//所取数据的真实行数
                //取得所有数据，用于导出
                var founds = CPAS.GetOrders(whereExprList, 0, null, orderExpr, asc, out rowCount);
                // An empty result returns failure with an empty filePath, and no file is written.
                if (founds.Count() == 0) {
                    result.success = false;
                    result.filePath = string.Empty;
                    result.message = "没有数据导出！";
                    return result;
                }
                var dt = founds.ToDataTable();
                // Formatting has to come before FilterExportCols. The formatters are looked up by
                // field name, and FilterExportCols renames the kept columns to their display
                // titles.
                FormatExportQueryData(gridFlag, dt);
                // gridFlag goes in as the sheetNo argument, so FilterExportCols takes its
                // two-character prefix from it.
                FilterExportCols(data, gridFlag, dt);
                var queryGridName = CPAS.GetQueryGridName(gridFlag);
                var paramDict = new Dictionary<string, JToken>{
                    { "queryGridName", queryGridName}
                    };
                //按格式导出
                var formatters = new Dictionary<string, ExcelColumnFormatter>();
                // The grid name is passed with the table so the service can label the workbook;
                // the returned file path goes back to the client.
                fileName = CPAS.CreateExcel(dt, paramDict);
                result.success = true;
                result.filePath = fileName;
                return result;
            }
            catch (Exception ex) {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }
        /// <summary>
        /// 格式化查询结果集（根据查询表格展示时的列format配置，格式化导出的数据）
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="dt"></param>
        protected void FormatExportQueryData(string gridFlag, DataTable dt) {
            //格式化导出数据
            GridCommonAppService GCAS = new GridCommonAppService();
            // The first two characters of gridFlag act as the sheet number when the saved column
            // layout is loaded.
            var sheetNo = string.IsNullOrEmpty(gridFlag) ? "" : gridFlag.Substring(0, 2);
            var colsDTO = GCAS.LoadGridColumns(gridFlag, sheetNo, CurrentOperId,null);
            Dictionary<string, string> flts = new Dictionary<string, string>();
            int pos = 0;
            for (int i = 0; i < colsDTO.Count; i++) {
                // pos moves forward only for configured columns present in the table. Example:
                // config [b, x, a] with columns [a, b, c] gives [b, a, c]; x is skipped and
                // unconfigured columns end up after the configured ones.
                GridColumnDTO gdr = colsDTO[i];
                //将查询gridcol的列按配置顺序排序
                if (dt.Columns[gdr.field] != null)
                    dt.Columns[gdr.field].SetOrdinal(pos++);

                // Only columns that have a formatter go into the map, keyed by the configured
                // field name.
                if (!string.IsNullOrEmpty(gdr.formatter)) flts.Add(gdr.field, gdr.formatter);
            }
            //处理列值的格式化
            DataColumnCollection cols = dt.Columns;
            for (int cix = 0; cix < cols.Count; cix++) {
                // Table names are trimmed before the lookup, and the dictionary match is
                // case-sensitive.
                if (flts.ContainsKey(cols[cix].ColumnName.Trim())) {
                    var fmt = flts[cols[cix].ColumnName.Trim()];
                    for (int rix = 0; rix < dt.Rows.Count; rix++) {
                        // Each cell is replaced in place with its formatted value, row by row.
                        dt.Rows[rix][cols[cix].ColumnName.Trim()] = GetFormatColInfoForQueryGrid(fmt, dt.Rows[rix][cols[cix].ColumnName.Trim()]);
                    }
                }
            }
        }
        /// <summary>
        /// The column layout is loaded with the client's gridPattern. Columns not in that layout
        /// are removed, and the rest are renamed to their titles.
        /// </summary>
        protected virtual void FilterExportCols([FromBody] JObject data, string sheetNo, DataTable dt) {
            //根据查询设计表过滤导出的数据
            if (data["gridFlag"] != null) {
                var gridFlag = data["gridFlag"].ToObject<string>();

                var outPutSheetNo = string.Empty;
                if (!string.IsNullOrEmpty(sheetNo)) {
                    // The prefix comes from sheetNo when it is given. Otherwise it comes from
                    // gridFlag, but only if gridFlag has at least two characters; if not, the
                    // prefix stays empty.
                    outPutSheetNo = sheetNo.Substring(0, 2);
                }
                else if (gridFlag.Length >= 2) {
                    outPutSheetNo = gridFlag.Substring(0, 2);
                }
                GridCommonAppService GCAS = new GridCommonAppService();
                var pattern = data["gridPattern"] == null ? string.Empty : data["gridPattern"].ToObject<string>();
                var colsDTO = GCAS.LoadGridColumns(gridFlag, outPutSheetNo, CurrentOperId, pattern);
                List<string> colnames = new List<string>();
                for (int gix = 0; gix < dt.Columns.Count; gix++) {

                    var colName = dt.Columns[gix].ColumnName.ToLower();
                    // Field names are compared in lower case, so "Sheet_No" in the layout keeps
                    // the column sheet_no.
                    if (colsDTO.Count(t => t.field.ToLower() == colName) == 0) {
                        dt.Columns.Remove(colName);
                        // Removing a column shifts the next one into index gix, so gix is stepped
                        // back to avoid skipping it. Example: with [sheet_no, extra, memo],
                        // removing extra brings memo to index 1, which is checked next.
                        gix--;
                    }
                    else {
                        var col = colsDTO.Where(t => t.field.ToLower() == colName).FirstOrDefault();
                        // After renaming, the exported header shows the configured title and no
                        // longer the field name.
                        if (col != null) dt.Columns[gix].ColumnName = col.title;
                    }
                }
            }
        }
        /// <summary>
        /// 根据格式化样式名称和列值，返回格式化后的列值(导出查询功能时使用)
        /// </summary>
        /// <param name="fmt"></param>
        /// <param name="colVal"></param>
        /// <returns></returns>
        protected virtual object GetFormatColInfoForQueryGrid(string fmt, object colVal) {
            // Maps a formatter name from the grid layout to export text. Names it does not know
            // pass the value through unchanged.
            string formatString = "";
            object outobj = colVal;
            switch (fmt) {
                case "amount":
                    formatString = _sheetAS.AmountFormat;
                    // Numbers are converted to double and formatted with the sheet service's
                    // AmountFormat; DBNull becomes an empty string.
                    outobj = (colVal != DBNull.Value) ? Convert.ToDouble(colVal).ToString(formatString) : ""; break;
                case "date":
                    formatString = _sheetAS.DateFormat;
                    // Dates are formatted with the sheet service's DateFormat; DBNull becomes an
                    // empty string.
                    outobj = (colVal != DBNull.Value) ? Convert.ToDateTime(colVal).ToString(formatString) : ""; break;
                case "approved":
                    // The value is read as text with "false" as the fallback argument. Only
                    // "false" in any case gives the not-approved label; every other value gives
                    // the approved label.
                    outobj = (SIConverter.TryStr(colVal, "false").ToLower() == "false") ? "未审核" : "已审核"; break;
                case "doCheckFlag":
                    switch (SIConverter.TryStr(colVal, "0")) {
                        case "0": outobj = "未复核"; break;
                        case "1": outobj = "已复核"; break;
                        case "2": outobj = "无需复核"; break;
                        // Any code other than "0" or "1" gets the same label as "2".
                        default: outobj = "无需复核"; break;
                    }
                    break;
                default: outobj = colVal; break;
            }
            return outobj;
        }
    }
}
