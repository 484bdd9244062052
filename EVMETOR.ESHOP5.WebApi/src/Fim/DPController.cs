/*
 * Serves the payment sheet screens through a Web API controller: branch lookups, supplier-based
 * sheet filtering, sorting, supplier detail lookup, settings and Excel export. Branch lookups go
 * through CommonAppService, while sheet work goes through the DPAppService given to the base class
 * and reached as DPAS. Each POST action first checks that its required JSON keys are present, then
 * does its work inside try/catch, so an exception comes back as success=false with the exception
 * message instead of an HTTP error. ExportQuery reuses the where and order-by overrides, then
 * reorders, formats, filters and renames columns before DPAS writes the Excel file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Data;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Fim;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;


namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// The five generic arguments bind the base sheet controller to this sheet's master, detail and
    /// order DTOs and its master and detail entities; the base class calls the overrides below when
    /// it builds queries and settings.
    /// </summary>
    public class DPController : BaseSheetController<DPMasterDTO, DPDetailDTO, DPOrderDTO, t_fm_recpay_gx_master, t_fm_recpay_detail>
    {
        /// <summary>
        /// Used only by the two branch lookup actions; the sheet service is held by the base class
        /// instead.
        /// </summary>
        private Application.Common.CommonAppService ComAS;

        /// <summary>
        /// The DPAppService passed to the base becomes BaseAS, and the DPAS property depends on
        /// that: it casts BaseAS back to DPAppService.
        /// </summary>
        public DPController()
            : base(new DPAppService())
        {
            this.ComAS = new Application.Common.CommonAppService();
        }


        /// <summary>
        /// The cast succeeds because the constructor supplied a DPAppService; if BaseAS were ever
        /// set to another service type, this would throw InvalidCastException.
        /// </summary>
        protected DPAppService DPAS { get { return (DPAppService)this.BaseAS; } }

        #region
        /// <summary>
        /// 查询分店 根据分店号
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            var result = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                // The keys id and clsNo must both be present, even though only id is checked for
                // content; a missing key returns an ArgNull message without calling the service.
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
                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }
                var id = data["id"].ToObject<string>();
                // An id that is empty or only whitespace is rejected here before any lookup.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入分店编码！", id);
                    return result;
                }
                // "ALL" is answered with a made-up row and never reaches the service; the match is
                // case-sensitive and uses the untrimmed id, so " ALL" or "all" go to the normal
                // lookup.
                if (id == "ALL")
                {
                    result.data = new BranchDTO { id = "ALL", name = "所有分店", man = "", tel = "", apply_branch_no = "", apply_branch_name = "" };
                    result.count = 1;
                    return result;
                }
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var branchHeader = GlobalContext.Gvar.BranchHeader;
                var extra = new Dictionary<string, JToken>() { 
                            { "chainStoreType", data["chainStoreType"] == null? "0" : data["chainStoreType"].ToObject<string>()},
                            { "CurrentOperId", JToken.FromObject(CurrentOperId)}, //   述职账号
                            { "CurrentBranchNo", JToken.FromObject(CurrentBranchNo)},// 述职账号对应的地点
                            { "CurrentAreaNo", JToken.FromObject (CurrentAreaNo)},
                            { "IsAreaLogin", JToken.FromObject (IsAreaLogin) },// //  是否地点登录
                            { "CurrentBranchTradeType", JToken.FromObject (CurrentBranchTradeType)},// 述职账号对应的地点行业类型
                            { "BranchHeader", JToken.FromObject(branchHeader)}
                        };

                // A missing tradeType or filterTradeType reads as "", a missing chainStoreType as "0".
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();

                // The service gets the requested id and filters together with the signed-in
                // operator's branch, trade type, area login flag, area and operator id, so what
                // matches depends on who is calling.
                var list = this.ComAS.QueryBranchById(id, 
                                                         CurrentBranchTradeType, 
                                                         tradeType, filterTradeType, clsNo, 
                                                         CurrentBranchNo, IsAreaLogin, 
                                                         CurrentAreaNo, CurrentOperId, 
                                                         chainStoreType, "0", "");


                // Exactly one match fills data; several matches give data=null with the count, so
                // the caller can tell an ambiguous id from a missing one; for example, two matches
                // return data null and count 2 with no message.
                if (list != null && list.Count>0)
                {
                    if (list.Count>1)
                    {
                         result.data = null; result.count = list.Count;
                    }
                    else
                    {
                        result.data = list[0];
                        result.count = list.Count;
                    }
                }
                else 
                {
                    // success is left at the DTO's default here, so a missing branch is told apart
                    // only by count 0 and the message.
                    result.data = null; result.count = 0;
                    result.message = string.Format("分店【{0}】不存在！", id);
                }  
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the service, becomes a failed response with
                // its message.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 查询分店
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            var result = new GridResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // rows, page and clsNo are required even when loadAll is set, because these checks
                // run before loadAll is read.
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
                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }
                // int? lets a JSON null come through as null rather than throwing.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;      
                // With loadAll the paging values become null, and the service is given null page
                // and rows.
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }

                var query = "";
                if (data["query"] != null)
                {
                    query = data["query"].ToObject<string>();
                }
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int total = 0;
                var branchHeader = GlobalContext.Gvar.BranchHeader;
                var extra = new Dictionary<string, JToken>() { 
                            { "chainStoreType", data["chainStoreType"] == null? "0" : data["chainStoreType"].ToObject<string>()},
                            { "CurrentOperId", JToken.FromObject(CurrentOperId)}, //   述职账号
                            { "CurrentBranchNo", JToken.FromObject(CurrentBranchNo)},// 述职账号对应的地点
                            { "CurrentAreaNo", JToken.FromObject (CurrentAreaNo)},
                            { "IsAreaLogin", JToken.FromObject (IsAreaLogin) },// //  是否地点登录
                            { "CurrentBranchTradeType", JToken.FromObject (CurrentBranchTradeType)},// 述职账号对应的地点行业类型
                            { "BranchHeader", JToken.FromObject(branchHeader)}
                        };

                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();
                var list = this.ComAS.QueryBranches(CurrentBranchNo, 
                                                CurrentBranchTradeType, IsAreaLogin, 
                                                CurrentAreaNo, clsNo, 
                                                tradeType, filterTradeType, 
                                                query, page, rows, out total, 
                                                CurrentOperId, chainStoreType, "0", "");
                // With loadAll, total is taken from the number of rows returned rather than from
                // the service's out value.
                if (loadAll)
                {
                    total = list.Count;
                }
                if (list != null && list.Count > 0)
                {
                    result.rows.AddRange(list);
                }
                // The synthetic "ALL" row is always put first, even when nothing matched, and
                // total is raised by one to count it; for example, a service total of 25 with a
                // 10-row page returns 11 rows and total 26.
                result.rows.Insert(0, new BranchDTO { id = "ALL", name = "所有分店", man = "", tel = "", apply_branch_no = "", apply_branch_name = "" });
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
        #endregion

        #region /////

        /// <summary>
        /// Adds this sheet's filters on top of the base class's list; all expressions in the list
        /// apply together.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_gx_master, bool>>> CreateWhereExpression(JObject data)
        {
            var lst = base.CreateWhereExpression(data);
            bool approved;
            // A missing "approved", or any text that bool.TryParse rejects, such as "" or "1", adds
            // no approval filter at all.
            if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out approved))
            {
                if (approved)
                    lst.Add(x => x.approve_flag == "1");
                else
                    lst.Add(x => x.approve_flag != "1");
            }
            // A present but empty customerNo adds no supplier filter.
            if (data["customerNo"] != null)
            {
                var customerNo = data["customerNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(customerNo))
                    lst.Add(m => m.sup_no == customerNo);
            }
            if (data["branchNo"] != null)
            {
                var branchNo = data["branchNo"].ToObject<string>();
                // Sheets stored with branch_no "ALL" belong to every branch, so they match any
                // requested branch.
                if (!string.IsNullOrEmpty(branchNo))
                    lst.Add(m => m.branch_no == branchNo || m.branch_no == "ALL");
            }


            // Operator "1001" skips this block and is not limited to any supplier list; every
            // other operator sees only sheets whose supplier is granted to their branch group.
            if (CurrentOperId != "1001")
            {
                var evmetorRepository = new EvmetorRepository();
                var branch = evmetorRepository.t_bd_branch_info.Where(x => x.branch_no == this.CurrentBranchNo)
                                                      .FirstOrDefault();
                var supplierq = evmetorRepository.t_bd_supcust_info;
                List<string> lstSupcust = new List<string>();
                if (branch != null)
                {
                    // The grant key is the branch's own number when trade_type is "1", otherwise
                    // its branch_header when that is not "0000"; all other branches use "0000".
                    // For example, trade_type "2" with header "0001" gives key "0001".
                    if (branch.trade_type == "1" || branch.branch_header != "0000")//连锁总部
                    {
                        var _branchHeader = branch.trade_type == "1" ? branch.branch_no : branch.branch_header;
                        // DefaultIfEmpty("") turns an empty result into a one-item list holding
                        // "", so the filter then matches only sheets whose sup_no is "".
                        lstSupcust = supplierq.Where(x => x.branch_grant == _branchHeader
                                                                         && x.supcust_flag == "S")
                                              .Select(x => x.supcust_no)
                                              .DefaultIfEmpty("")
                                              .ToList();

                    }
                    else //单店 查看包含 兼职供应商
                    {
                        lstSupcust = supplierq.Where(x => x.branch_grant == "0000"
                                                          && x.supcust_flag == "S")
                                               .Select(x => x.supcust_no)
                                               .DefaultIfEmpty("")
                                               .ToList();
                    }
                }
                // If the signed-in branch is not found, lstSupcust stays empty and this filter
                // matches no sheet.
                lst.Add(x => lstSupcust.Contains(x.sup_no));
            }

            //供应商状态(供应商权限)
            IList<string> supplierNo = SupermarketWhereExpression();
            // A null or empty list from SupermarketWhereExpression adds nothing; otherwise it
            // narrows the suppliers further on top of the branch grant filter.
            if (supplierNo != null && supplierNo.Count > 0)
            {
                lst.Add(f => supplierNo.Contains(f.sup_no));
            }

            return lst;
        }

        /// <summary>
        /// Returns null for an empty or unknown sort key, which leaves the ordering to the caller.
        /// </summary>
        protected override Expression<Func<DPOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<DPOrderDTO, object>> expr = null;
            var sort = (data["sort"] != null) ? data["sort"].ToObject<string>() : "";
            var order = (data["order"] != null) ? data["order"].ToObject<string>() : "";
            // Only the exact text "asc" sorts ascending; a missing or different order value, such
            // as "ASC", sorts descending.
            asc = order == "asc";
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        expr = e => e.sheet_no;
                        break;
                    case "approved":
                        // Value-typed fields are wrapped in an anonymous type instead of being
                        // returned as object, which keeps a boxing conversion out of the
                        // expression tree.
                        expr = e => new { approved = e.approved };
                        break;
                    case "oper_name":
                        expr = e => e.oper_name;
                        break;
                    case "sup_name":
                        expr = e => e.sup_name;
                        break;
                    case "oper_date":
                        expr = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        expr = e => new { sheet_amt = e.sheet_amt };
                        break;
                    default:
                        break;
                }
            }
            return expr;
        }

        #endregion////

        #region 双击供应商返回入库明细

        [HttpPost]
        public GridResponseDTO<DPDetailDTO> GetDPDTOBySelectedSupcustNo([FromBody]JObject obj)
        {
            var result = new GridResponseDTO<DPDetailDTO>();
            try
            {
                // obj, supcustNo and branchNo must all be present; a missing key returns before
                // the service is called.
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
                var supcustNo = obj["supcustNo"] != null ? obj["supcustNo"].ToObject<string>() : "";
                var branchNo = obj["branchNo"] != null ? obj["branchNo"].ToObject<string>() : "";
                string errorMsg = string.Empty;
                var branchHeader = GlobalContext.Gvar.BranchHeader;
                // The service reports problems through errorMsg by reference instead of throwing,
                // and it also receives the branch header and the caller's branch and trade type.
                var list = DPAS.GetDPDTOBySelectedSupcustNo(supcustNo, branchNo, branchHeader, 
                                                                CurrentBranchNo, CurrentBranchTradeType, ref errorMsg);
                // Rows are returned even when errorMsg is set; success is false exactly when
                // errorMsg is non-empty, and message carries errorMsg, which is empty on success.
                result.rows.AddRange(list); 
                result.total = list.Count;
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    result.success = false;
                }
                else
                {
                    result.success = true;
                }
                result.message = errorMsg;

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        #endregion

        #region 查询

        #region 应付款单、付款单保存包含参数

        /// <summary>
        /// 获取付款单、应付款单保存包含参数
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // The base settings are added first; JObject.Add throws on a property name that
            // already exists, so these names must not also be added by the base.
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave)); //保存并审核    
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum)); //大数检查
            setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));
            setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));
            setting.Add(new JProperty("cpAfterDp", _sheetAS.CPAfterDP));
        }
        #endregion

        #region 导出
        /// <summary>
        /// 导出按表结构查询出来的订单
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual ExportResponseDTO ExportQuery([FromBody]JObject data)
        {
            // Exports the same filtered and sorted sheet list the query grid shows.
            var result = new ExportResponseDTO();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // gridFlag picks the grid layout whose columns, formats and titles shape the
                // export.
                if (data["gridFlag"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "gridFlag");
                    return result;
                }
                string path = string.Empty;
                var gridFlag = data["gridFlag"].ToObject<string>();
                // Uses the same filters as the on-screen query, including the supplier grant
                // limits, so an export cannot include sheets the query would hide.
                var wheres = CreateWhereExpression(data);
                bool asc;
                var order = CreateOrderByExpression(data, out asc);
                int total;
                var orders = DPAS.GetOrders(wheres, 0, null, order, asc, out total);
                // An empty result returns a failure message and an empty path, and no file is
                // created.
                if (orders.Count() == 0)
                {
                    result.success = false;
                    result.filePath = string.Empty;
                    result.message = "没有数据导出！";
                    return result;
                }
                // Copied into a DataTable so columns can be moved, reformatted, removed and
                // renamed before the Excel file is written.
                var dt = orders.ToDataTable();


                // Formatting must run before FilterExportCols, because it finds columns by field
                // name and FilterExportCols renames them to display titles; in the other order no
                // formatter would match.
                FormatExportQueryData(gridFlag, dt);
                FilterExportCols(data, gridFlag, dt);

                // The grid name is handed to CreateExcel along with the table.
                var extendedProperties = new Dictionary<string, JToken> { 
                        {"queryGridName" , DPAS.GetQueryGridName(gridFlag)}, };

                // CreateExcel writes the file and returns its path, which goes back to the client.
                path = DPAS.CreateExcel(dt, extendedProperties);

                result.success = true;
                result.filePath = path;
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
        /// Moves table columns into the grid's configured order, then rewrites every value in a
        /// column that has a formatter with its display text.
        /// </summary>
        protected void FormatExportQueryData(string gridFlag, System.Data.DataTable dt)
        {
            var gridAS = new GridCommonAppService();

            // The grid type is the first two characters of gridFlag; a one-character flag makes
            // Substring throw, and ExportQuery's catch reports that as a failure.
            var gridTypeFlag = string.IsNullOrEmpty(gridFlag) ? "" : gridFlag.Substring(0, 2);

            // No grid pattern is passed here, while FilterExportCols passes the request's
            // gridPattern.
            var columns = gridAS.LoadGridColumns(gridFlag, gridTypeFlag, CurrentOperId, null);
            var dicFmts = new Dictionary<string, string>();
            var pos = 0;
            for (var i = 0; i < columns.Count; i++)
            {
                var col = columns[i];

                if (dt.Columns[col.field] != null)
                {
                    // Moves each configured column found in the table to the front in the grid's
                    // order; grid columns the table lacks are skipped.
                    dt.Columns[col.field].SetOrdinal(pos++);
                }
                if (!string.IsNullOrEmpty(col.formatter))
                {
                    // Dictionary.Add throws if two grid columns share a field name.
                    dicFmts.Add(col.field, col.formatter);
                }
            }
            DataColumnCollection Cols = dt.Columns;
            for (int j = 0; j < Cols.Count; j++)
            {
                // Column names are trimmed before the lookup, so a name with stray spaces still
                // finds its formatter.
                if (dicFmts.ContainsKey(Cols[j].ColumnName.Trim()))
                {
                    var fmt = dicFmts[Cols[j].ColumnName.Trim()];
                    for (var k = 0; k < dt.Rows.Count; k++)
                    {
                        dt.Rows[k][Cols[j].ColumnName.Trim()] = GetFormatColInfoForQueryGrid(fmt, dt.Rows[k][Cols[j].ColumnName.Trim()]);
                    }
                }
            }


        }
        /// <summary>
        /// 导出tab过滤列
        /// </summary>
        /// <param name="data"></param>
        protected virtual void FilterExportCols([FromBody]JObject data, string sheetNo, DataTable dt)
        {
            // With no gridFlag the table is exported with every column under its field name.
            if (data["gridFlag"] != null)   //查询导出时，是否进行列名替换
            {
                var gridFlag = data["gridFlag"].ToObject<string>();
                var gridType = string.Empty;
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    // In ExportQuery this parameter receives gridFlag, so the grid type comes from
                    // the same flag; a non-empty value shorter than two characters makes Substring
                    // throw.
                    gridType = sheetNo.Substring(0, 2);
                }
                else if (gridFlag.Length >= 2)
                {
                    gridType = gridFlag.Substring(0, 2);
                }
                var gridAS = new GridCommonAppService();
                var gridPattern = data["gridPattern"] == null ? string.Empty : data["gridPattern"].ToObject<string>();
                var columns = gridAS.LoadGridColumns(gridFlag, gridType, CurrentOperId, gridPattern);
                // Field names are compared case-insensitively; columns the grid layout does not
                // list are dropped.
                for (var i = 0; i < dt.Columns.Count; i++)
                {
                    var colName = dt.Columns[i].ColumnName.ToLower();
                    if (columns.Count(t => t.field.ToLower() == colName) == 0)
                    {
                        dt.Columns.Remove(colName);
                        // After a removal the next column moves into slot i, so i is stepped back
                        // to avoid skipping it.
                        i--;
                    }
                    else
                    {
                        var col = columns.Where(t => t.field.ToLower() == colName)
                            .FirstOrDefault();
                        if (col != null)
                        {
                            // Kept columns are renamed to their grid titles, which become the
                            // Excel headers.
                            dt.Columns[i].ColumnName = col.title;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a grid formatter name and a raw cell value to the text shown in the export; an
        /// unknown formatter returns the value unchanged.
        /// </summary>
        protected virtual object GetFormatColInfoForQueryGrid(string fmt, object colVal)
        {
            var dateformat = "";
            object result = colVal;
            switch (fmt)
            {

                case "amount":
                    dateformat = _sheetAS.AmountFormat;
                    // DBNull becomes an empty string; other values are converted to double and
                    // formatted with the sheet service's amount format.
                    result = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(dateformat);
                    break;
                case "date":
                    dateformat = _sheetAS.DateFormat;
                    result = colVal == DBNull.Value ? "" : Convert.ToDateTime(colVal).ToString(dateformat);
                    break;
                case "approved":
                    // Any value whose text is "false" in any letter case, or that falls back to
                    // "false", reads as not approved; everything else reads as approved. For
                    // example, true gives "True", lowered to "true", so approved.
                    result = SIConverter.TryStr(colVal, "false").ToLower() == "false" ? "未审核" : "已审核";
                    break;
                case "doCheckFlag":
                    // "0" means not rechecked and "1" rechecked; "2" and any other value both mean
                    // no recheck needed.
                    switch (SIConverter.TryStr(colVal, "0"))
                    {
                        case "0":
                            result = "未复核";
                            break;
                        case "1":
                            result = "已复核";
                            break;
                        case "2":
                            result = "无需复核";
                            break;

                        default:
                            result = "无需复核";
                            break;
                    }
                    break;
                default:
                    result = colVal;
                    break;
            }
            return result;
        }

        #endregion
        #endregion
    }
}
