/*
 * Serves customer charge sheets over Web API, building query filters and sort keys and writing
 * Excel exports of sheet lists, sheet details and single sheets. CreateWhereExpression narrows
 * rows by approval state, the operator's branch or area scope, a customer-visibility system
 * setting and optional customer-number and minimum-amount conditions; CreateOrderByExpression
 * picks the sort key. ExportQuery feeds both into _sheetAS.GetOrders, then reorders, formats,
 * filters and renames the columns against the grid configuration loaded from GridCommonAppService
 * before writing the file. ExportDetail and ExportSheet read one sheet through FCAS. Every export
 * writes under the application's ExportFiles folder and returns a path relative to the site root,
 * or a response with success false and a message.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.AccessControl;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Fim {

    /// <summary>
    /// 客户费用Controller
    /// </summary>
    public class FCController : BaseSheetController<FCMasterDTO, FCDetailDTO, FCOrderDTO, t_fm_charge_master, t_fm_charge_detail> {
        /// <summary>
        /// Created in the constructor and read only by CreateWhereExpression, to fetch the
        /// customer-visibility setting.
        /// </summary>
        private ISysSettingService _sysSetSrv;

        /// <summary>
        /// 系统设置主表
        /// </summary>
        protected ISysSettingService SysSettingSrv {
            get {
                return _sysSetSrv;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public FCController() : base(new FCAppService()) {
            _sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// 获取当前的客户费用服务
        /// </summary>
        protected FCAppService FCAS {
            // The cast succeeds because the constructor passes an FCAppService to the base class.
            get { return (FCAppService)BaseAS; }
        }

        /// <summary>
        /// 重写方法：创建过滤条件的Lamda表达式
        /// </summary>
        /// <param name="data">包含过滤条件的客户端数据</param>
        /// <returns>根据过滤条件创建的Lamda表达式</returns>
        protected override List<Expression<Func<t_fm_charge_master, bool>>> CreateWhereExpression(JObject data) {
            // Starts from the base class filters and appends more; every expression in the list
            // must hold for a row to be returned.
            List<Expression<Func<t_fm_charge_master, bool>>> wherelist = base.CreateWhereExpression(data);
            // A missing or unparsable "approved" value adds no approval filter. "true" keeps rows
            // whose approve_flag is "1", and "false" keeps all others, including rows with a null
            // flag.
            if (bool.TryParse(data.GetValue("approved")?.ToString(), out bool isApprove)) {
                if (isApprove) wherelist.Add(x => x.approve_flag == "1");
                else wherelist.Add(x => x.approve_flag != "1");
            }

            #region 添加根据登陆人不同的过滤语句
            // Operator "1001" skips both the branch scope and the customer-visibility filter
            // below. Every other operator gets exactly one branch rule from the chain that
            // follows.
            if (this.CurrentOperId != "1001") {
                EvmetorRepository rep = new EvmetorRepository();
                List<string> lstChild = new List<string>();
                if (GlobalContext.Gvar.IsBranchLeague) {
                    // In branch-league mode the scope is every branch whose branch_header is the
                    // current branch, excluding trade_type "5", plus the current branch itself.
                    var info = rep.t_bd_branch_info.Where(a => a.trade_type != "5" && a.branch_header == this.CurrentBranchNo);
                    var query = info.Select(a => a.branch_no);

                    // Any() and ToList() each run the query. When nothing matches, lstChild stays
                    // an empty list, so Contains matches no row.
                    if (query.Any()) {
                        lstChild = query.ToList();
                    }
                    // The lambda captures lstChild and the controller itself, so their values are
                    // read when the query runs, not when the expression is built.
                    wherelist.Add(e => lstChild.Contains(e.branch_no) || e.branch_no == this.CurrentBranchNo);
                }
                else if (this.IsAreaLogin && !string.IsNullOrEmpty(this.CurrentAreaNo.Trim())) {
                    // For an area login the scope is the branches whose branch_clsno equals the
                    // trimmed area number, excluding trade_type "5".
                    var info =
                        rep.t_bd_branch_info.Where(
                            a => a.trade_type != "5"
                                 && a.branch_clsno == this.CurrentAreaNo.Trim());
                    var query = info.Select(a => a.branch_no);
                    if (query.Any()) {
                        lstChild = query.ToList();
                    }
                    // Unlike the other scopes, this one does not add the current branch. An area
                    // with no matching branches therefore returns no rows.
                    wherelist.Add(e => lstChild.Contains(e.branch_no));
                }
                else if (this.CurrentBranchNo == "0000") {
                    // For branch "0000", child branches with trade_type "1" are excluded as well
                    // as those with "5". Branch "0000" itself is still added by the expression
                    // below.
                    var info = rep.t_bd_branch_info.Where(a => a.trade_type != "5" && a.trade_type != "1" && a.branch_header == this.CurrentBranchNo);
                    var query = info.Select(a => a.branch_no);
                    if (query.Any()) {
                        lstChild = query.ToList();
                    }
                    wherelist.Add(e => lstChild.Contains(e.branch_no) || e.branch_no == this.CurrentBranchNo);
                } else {
                    wherelist.Add(e => e.branch_no == this.CurrentBranchNo); //显示本分店的
                }


                // "adm_customer_type" defaults to "3" when passed that fallback. "1" applies no
                // customer filter, "2" and "3" restrict supcust_no to the list from GetSupcustInfo
                // with false or true, and any other value also applies no filter.
                string appControlParm = SysSettingSrv.GetSystemValByVarId("adm_customer_type", "3");

                if (appControlParm != "1") {
                    List<string> supcust_no_list = new List<string>();
                    ICustomerService SupplierSrv = new CustomerService();
                    switch (appControlParm) {
                        case "2":
                            supcust_no_list = SupplierSrv.GetSupcustInfo(this.CurrentBranchNo, false);
                            // An empty list from GetSupcustInfo makes this filter match no row.
                            wherelist.Add(e => supcust_no_list.Contains(e.supcust_no));
                            break;
                        case "3"://登录人权限分配
                            supcust_no_list = SupplierSrv.GetSupcustInfo(this.CurrentBranchNo, true);
                            wherelist.Add(e => supcust_no_list.Contains(e.supcust_no));
                            break;
                    }
                }
            }


            #endregion

            #region 查询条件
            //客户编号
            if (data["customerNo"] != null) {
                // The match is exact; an empty string adds no condition.
                var customerNo = data["customerNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(customerNo)) {
                    wherelist.Add(m => m.supcust_no == customerNo);
                }
            }
            //单据金额
            if (data["sheetAmt"] != null) {
                // The comparison is strictly greater. For example, "100" keeps a sheet of 100.01
                // and drops one of exactly 100; rows with a null sheet_amt are always dropped.
                // Text that does not parse as a decimal adds no condition.
                var sheetAmt = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = 0;
                if (decimal.TryParse(sheetAmt, out sheetAmtm)) {
                    wherelist.Add(e => e.sheet_amt != null && (decimal)e.sheet_amt > sheetAmtm);
                }
            }
            #endregion

            // The expressions are only built here; they run when the caller passes them to a query
            // such as _sheetAS.GetOrders.
            return wherelist;
        }
        /// <summary>
        /// 重写方法：用于存在多个查询语句，创建OrderBy过滤条件
        /// </summary>
        /// <param name="data">包含过滤条件的客户端数据</param>
        /// <param name="asc">OrderBy过滤条件，true表示正序，false表示倒序</param>
        /// <returns>根据OrderBy过滤条件创建的Lamda表达式</returns>
        protected override Expression<Func<FCOrderDTO, object>> CreateOrderByExpression(JObject data,
            out bool asc) {
            // Stays null when sort is missing, empty or not one of the listed field names, leaving
            // the default ordering to the caller.
            Expression<Func<FCOrderDTO, object>> sortexpr = null;

            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";

            // Ascending only for the exact lowercase text "asc". A missing or empty order, or
            // "ASC", sorts descending.
            asc = order == "asc";

            if (!string.IsNullOrEmpty(sort)) {
                switch (sort) {
                    case "sheet_no":
                        sortexpr = e => e.sheet_no;
                        break;
                    case "approved":
                        sortexpr = e => new {
                            e.approved
                        };
                        break;
                    case "oper_name":
                        sortexpr = e => e.oper_name;
                        break;
                    case "sup_name":
                        sortexpr = e => e.sup_name;
                        break;
                    case "oper_date":
                        sortexpr = e => new
                        {
                            e.oper_date
                        };
                        break;
                    case "sheet_amt":
                        sortexpr = e => new
                        {
                            e.sheet_amt
                        };
                        break;
                }
            }

            return sortexpr;
        }

        #region 打印选项特殊设置
        /// <summary>
        /// Adds five sheet-service flags to the settings sent to the client after the base
        /// settings. JObject.Add rejects a duplicate property name, so none of these names may
        /// already be set by the base.
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting) {
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));
            setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));
        }
        #endregion
        #region 单据导出
        /// <summary>
        /// 导出查询结果集
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public virtual ExportResponseDTO ExportQuery([FromBody] JObject data) {
            // Every failure, including exceptions thrown while querying or writing the file,
            // returns success false with a message instead of throwing.
            ExportResponseDTO response = new ExportResponseDTO();
            try {
                #region 获取导出数据并转换为一个DataTable对象
                if (data == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                // gridFlag selects the grid column configuration, which decides column order,
                // formatting, header titles and which columns are exported.
                if (data["gridFlag"] == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "gridFlag");
                    return response;
                }
                string filePath = string.Empty;
                string fileName = string.Empty;
                string gridFlag = data["gridFlag"].ToObject<string>();
                //查询条件以及排序条件组合
                List<Expression<Func<t_fm_charge_master, bool>>> wherelist = CreateWhereExpression(data);
                bool asc;
                Expression<Func<FCOrderDTO, object>> orderby = CreateOrderByExpression(data, out asc);
                int total;
                //单据列表查询
                List<FCOrderDTO> orders = _sheetAS.GetOrders(wherelist, 0, null, orderby, asc, out total);
                if (orders.Count() == 0) {
                    response.success = false;
                    response.filePath = string.Empty;
                    response.message = "没有数据导出！";
                    return response;
                }
                // The table's column names are the FCOrderDTO property names, which the grid
                // configuration matches against its field values.
                DataTable dataTable = orders.ToDataTable();
                #region 按照查询列表资料方案格式化显示值
                // Must run before FilterExportCols. It finds columns by field name, and
                // FilterExportCols renames matched columns to their display titles, after which
                // field names no longer match.
                FormatExportQueryData(gridFlag, dataTable);
                //按查询列格式化显示值
                FilterExportCols(data, gridFlag, dataTable);
                #endregion

                Dictionary<string, JToken> conditions = new Dictionary<string, JToken>();
                // The report name becomes the file name prefix in CreateExcel.
                conditions.Add("queryGridName", "客户费用");
                Dictionary<string, ExcelColumnFormatter> colFormatter = new Dictionary<string, ExcelColumnFormatter>();
                filePath = CreateExcel(dataTable, conditions);
                response.success = true;
                response.filePath = filePath;
                return response;
                #endregion
            }
            catch (Exception ex) {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        /// <summary>
        /// 导出为EXCEL表格
        /// </summary>
        /// <param name="dt">DataTable对象</param>
        /// <param name="conditions">查询的条件</param>
        /// <returns></returns>
        private string CreateExcel(DataTable dt, Dictionary<string, JToken> conditions) {
            // At 65535 or more rows the file is written as .xlsx; below that, as .xls. For
            // example, 70000 rows produce a name ending in .xlsx.
            bool bOver65535 = (dt.Rows.Count >= 65535);
            // Falls back to "单据列表" when the conditions carry no queryGridName.
            string reportName = (conditions.ContainsKey("queryGridName") ? conditions["queryGridName"].ToObject<string>() : "单据列表");
            string fileName = CreateFileName(reportName, bOver65535);
            string dirPath = GetServerExportPath();
            string physicalFileName = Path.Combine(dirPath, fileName);
            if (bOver65535) {
                ExcelHelper.GenerateExcelXLSX(dt, physicalFileName);
            } else {
                ExcelHelper.GenerateExcel(dt, physicalFileName);
            }
            string exportPath = GetClientExportFilePath(fileName);
            return exportPath;
        }
        /// <summary>
        /// 获取服务端导出文件存放文件夹的物理路径
        /// </summary>
        /// <returns></returns>
        private string GetServerExportPath() {
            // MapPath resolves to the ExportFiles folder under the application root. It relies on
            // HttpContext.Current, so it only works while a request is being handled.
            string physicalPath = HttpContext.Current.Server.MapPath("~/ExportFiles");

            //如果目录不存在则创建之
            if (!Directory.Exists(physicalPath)) {
                DirectoryInfo dirInfo = Directory.CreateDirectory(physicalPath);
                DirectorySecurity dirSecurity = new DirectorySecurity();
                // Grants Modify to the IIS_IUSRS group, with inheritance flags set for child
                // folders. This only happens when the folder is first created here.
                dirSecurity.AddAccessRule(new FileSystemAccessRule(
                                            @"IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit,
                                            PropagationFlags.InheritOnly, AccessControlType.Allow));

                dirInfo.SetAccessControl(dirSecurity);
            }

            return physicalPath;
        }
        /// <summary>
        /// 获取客户端导出文件的下载地址
        /// </summary>
        /// <returns></returns>
        private string GetClientExportFilePath(string fileName) {
            // Relative to the site root, so the client builds the download URL from this plus the
            // file name.
            string clientFileName = "ExportFiles/" + fileName;
            return clientFileName;
        }
        /// <summary>
        /// 判断文件路径是否直接位于指定文件夹内
        /// </summary>
        /// <returns></returns>
        private static bool IsFileInDirectory(string dirPath, string filePath) {
            // Both paths are resolved to full paths, so ".." segments are applied before
            // comparing. Trailing separators are trimmed so "X\" and "X" compare equal.
            string baseDir = Path.GetFullPath(dirPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fileDir = Path.GetDirectoryName(Path.GetFullPath(filePath));
            // Only the file's immediate parent folder counts, compared without case. For example,
            // a sheet number of "..\a" turns "C:\app\ExportFiles\..\a_…xls" into a file under
            // "C:\app", which fails the check; a nested subfolder fails too.
            return fileDir != null && string.Equals(fileDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), baseDir, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// 创建导出的文件名
        /// </summary>
        /// <returns></returns>
        private string CreateFileName(string reportName, bool is2007 = false) {
            string name = string.Empty;
            string fileExtension = "xls";
            if (is2007) {
                fileExtension = "xlsx";
            }
            // Produces reportName_yyyy-MM-dd_HHmmss plus the extension. Two exports with the same
            // report name in the same second get the same name.
            name += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), fileExtension);
            return name;
        }

        /// <summary>
        /// 将导出的数据按照查询列的顺序进行调整和过滤
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sheetNo"></param>
        /// <param name="dt"></param>
        private void FilterExportCols([FromBody] JObject data, string sheetNo, DataTable dt) {
            // Without gridFlag the table is left unchanged.
            if (data["gridFlag"] != null) {
                var gridFlag = data["gridFlag"].ToObject<string>();
                string sheetType = string.Empty;
                // The sheet type is the first two characters of sheetNo when given, otherwise of
                // gridFlag; a gridFlag shorter than two characters leaves it empty. ExportQuery
                // passes gridFlag as sheetNo, so the two give the same result there.
                if (!string.IsNullOrEmpty(sheetNo)) {
                    sheetType = sheetNo.Substring(0, 2);
                } else {
                    if (gridFlag.Length >= 2) {
                        sheetType = gridFlag.Substring(0, 2);
                    }
                }
                GridCommonAppService _gas = new GridCommonAppService();
                var queryGridCols = _gas.LoadGridColumns(gridFlag, sheetType, this.CurrentOperId);
                List<string> invalidCols = new List<string>();//记录在Excel导出时候，需要过滤掉的列的名称
                for (int i = 0; i < dt.Columns.Count; i++) {
                    // Matching ignores case on both sides, so column "Sheet_No" matches grid field
                    // "sheet_no".
                    string colName = dt.Columns[i].ColumnName.ToLower();
                    if (queryGridCols.Where(t => t.field.ToLower() == colName).Count() == 0) {
                        //如果刷选不到查询列，则为无效列
                        invalidCols.Add(dt.Columns[i].ColumnName);
                    } else {
                        //否则，替换为显示列的表头信息
                        GridColumnDTO grdCol = queryGridCols.Where(t => t.field.ToLower() == colName).FirstOrDefault();
                        if (grdCol != null)
                            dt.Columns[i].ColumnName = grdCol.title;
                    }
                }
                // Removes columns by their original names. These columns were never renamed, since
                // only matched columns receive a title.
                foreach (string col in invalidCols) {
                    //移除无效列
                    dt.Columns.Remove(col);
                }
            }
        }
        /// <summary>
        /// 查询结果集数据进行特殊格式化处理
        /// </summary>
        /// <param name="gridFlag">列表标识，唯一</param>
        /// <param name="dt">查询列表数据</param>
        protected void FormatExportQueryData(string gridFlag, DataTable dt) {
            //查找单据查询方案的列格式化信息
            GridCommonAppService gridCmnAppService = new GridCommonAppService();
            //因为没有_sys参数，故特殊直接根据单据类型标记前两位选取
            System.Collections.Generic.List<GridColumnDTO> queryGridCols = null;
            // The first two characters of gridFlag act as the sheet type.
            var sheetType = System.String.IsNullOrEmpty(gridFlag) ? "" : gridFlag.Substring(0, 2);
            queryGridCols = gridCmnAppService.LoadGridColumns(gridFlag, sheetType, this.CurrentOperId);
            Dictionary<string, string> formatCols = new Dictionary<string, string>();
            int pos = 0;
            // Columns are moved to the front in grid order. For example, with grid fields [b, a]
            // and table columns [a, c, b], b moves to position 0 and a to position 1, giving [b,
            // a, c]; columns missing from the grid stay after these.
            for (int i = 0; i < queryGridCols.Count; i++) {
                GridColumnDTO col = queryGridCols[i];

                // Each configured column found in the table is moved to the front in the grid's
                // order, so the export follows the grid's column order.
                if (dt.Columns[col.field] != null)
                    dt.Columns[col.field].SetOrdinal(pos++); //保持同视图收集的列顺序一致

                if (!string.IsNullOrEmpty(col.formatter)) {
                    // Keyed by field, so two grid columns with the same field and both with a
                    // formatter make Add throw.
                    formatCols.Add(col.field, col.formatter);
                }
            }

            DataColumnCollection cols = dt.Columns;
            for (int i = 0; i < cols.Count; i++) {
                // The lookup uses the trimmed column name against the grid field names. Columns
                // have not been renamed to titles yet, because this method runs before
                // FilterExportCols.
                if (formatCols.ContainsKey(cols[i].ColumnName.Trim())) {
                    string fmt = formatCols[cols[i].ColumnName.Trim()];
                    for (int j = 0; j < dt.Rows.Count; j++) {
                        // Each cell of a formatted column is replaced in place. Numeric formatters
                        // produce text such as a number rendered with the sheet's quantity or
                        // amount format.
                        dt.Rows[j][cols[i].ColumnName.Trim()] = GetFormatColInfoForQueryGrid(fmt, dt.Rows[j][cols[i].ColumnName.Trim()]);
                    }
                }
            }
        }
        /// <summary>
        /// 根据格式化信息描述返回格式化的显示列
        /// </summary>
        /// <param name="fmt">格式化信息</param>
        /// <param name="colVal">列值</param>
        /// <returns>根据格式化信息返回格式化后的列值</returns>
        protected virtual object GetFormatColInfoForQueryGrid(string fmt, object colVal) {
            // The numeric formats come from the sheet service settings. A DBNull value becomes an
            // empty string instead of being converted.
            string strFmt = "";
            object returnColVal = colVal;

            switch (fmt) {
                case "qty":
                    strFmt = this._sheetAS.QtyFormat;
                    returnColVal = colVal == DBNull.Value ? "" : (Convert.ToDouble(colVal).ToString(strFmt));
                    break;
                case "amount":
                    strFmt = this._sheetAS.AmountFormat;
                    returnColVal = colVal == DBNull.Value ? "" : (Convert.ToDouble(colVal).ToString(strFmt));
                    break;
                case "price":
                    strFmt = this._sheetAS.PriceFormat;
                    returnColVal = colVal == DBNull.Value ? "" : (Convert.ToDouble(colVal).ToString(strFmt));
                    break;
                case "date":
                    strFmt = this._sheetAS.DateFormat;
                    returnColVal = colVal == System.DBNull.Value ? "" : (Convert.ToDateTime(colVal).ToString(strFmt));
                    break;
                case "rate":
                    strFmt = this._sheetAS.RateFormat;
                    returnColVal = colVal == DBNull.Value ? "" : (Convert.ToDouble(colVal).ToString(strFmt));
                    break;
                case "approved":
                    // Only a value whose text is "false", in any case, becomes "未审核". Any other
                    // value, such as "True" or "1", becomes "已审核".
                    returnColVal = SIConverter.TryStr(colVal, "false").ToLower() == "false" ? "未审核" : "已审核";
                    break;
                case "orderStatus":
                    // Codes "0" to "3" map to status text. Any other code leaves returnColVal as
                    // the original value, because this switch has no default branch.
                    switch (SIConverter.TryStr(colVal, "0")) {
                        case "0":
                            returnColVal = "待处理";
                            break;

                        case "1":
                            returnColVal = "部分处理";
                            break;

                        case "2":
                            returnColVal = "已处理";
                            break;

                        case "3":
                            returnColVal = "终止";
                            break;

                    }
                    break;
                case "diOrderStatus":
                    // Codes "0" to "5" map to status text, and any other code becomes an empty
                    // string.
                    switch (SIConverter.TryStr(colVal, "0")) {
                        case "0":
                            returnColVal = "待处理";
                            break;

                        case "1":
                            returnColVal = "部分发货";
                            break;

                        case "2":
                            returnColVal = "全部发货";
                            break;

                        case "3":
                            returnColVal = "部分收货";
                            break;

                        case "4":
                            returnColVal = "全部收货";
                            break;

                        case "5":
                            returnColVal = "终止";
                            break;

                        default:
                            returnColVal = "";
                            break;
                    }
                    break;
                case "doCheckFlag":
                    // Codes other than "0" and "1" are shown the same way as "2".
                    switch (SIConverter.TryStr(colVal, "0")) {
                        case "0":
                            returnColVal = "未复核";
                            break;

                        case "1":
                            returnColVal = "已复核";
                            break;

                        case "2":
                            returnColVal = "无需复核";
                            break;

                        default:
                            returnColVal = "无需复核";
                            break;
                    }
                    break;

                default://text int等
                    // Text, integers and any formatter not listed above are exported unchanged.
                    returnColVal = colVal;
                    break;
            }

            return returnColVal;
        }


        /// <summary>
        /// 导出单据明细
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual ExportResponseDTO ExportDetail([FromBody] JObject data) {
            // The sheet number read here also drives the sheet type in FilterExportCols and the
            // file name.
            string sheetNo = data["sheetNo"].ToString();
            string fileName = string.Empty;
            string errorInfo = string.Empty;
            ExportResponseDTO response = new ExportResponseDTO();
            DataTable dtDataSource = new DataTable();
            // Fills dtDataSource in place; a false result carries the reason in errorInfo.
            bool outcome = Convert2ItemDetailExportDataTable(sheetNo, dtDataSource, ref errorInfo);
            if (outcome == false) {
                response.success = false;
                response.filePath = string.Empty;
                response.message = errorInfo;
                return response;
            }
            //按查询列格式化显示值
            FilterExportCols(data, sheetNo, dtDataSource);
            if (dtDataSource.Rows.Count == 0) {
                response.success = false;
                response.filePath = string.Empty;
                response.message = "没有查询到任何数据";
                return response;
            }
            fileName = GenerateItemDetailsExportFileName(sheetNo);
            string dirPath = GenerateExportDir();
            // The path is built from the trimmed sheet number. IsFileInDirectory then requires the
            // file to land directly in the export folder, so a sheet number containing path
            // separators or ".." is reported as invalid.
            string physicalFileName = dirPath + "\\" + fileName;
            string exportPath = "ExportFiles/" + fileName;
            if (!IsFileInDirectory(dirPath, physicalFileName)) {
                response.success = false;
                response.filePath = string.Empty;
                response.message = "单据编号无效！";
                return response;
            }
            // Always writes the older .xls format, regardless of the row count.
            ExcelHelper.GenerateExcel(dtDataSource, physicalFileName);
            response.success = true;
            response.filePath = exportPath;
            response.message = string.Empty;
            return response;
        }
        /// <summary>
        /// 生成单据明细导出文件的名称
        /// </summary>
        /// <param name="sheetNo">单据号</param>
        /// <returns>返回格式：单据编号_ItemDetails_yyyy-MM-dd_HHmmss.xls</returns>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo) {
            string fileName = string.Empty;
            // A blank sheet number gives a name that starts directly with "ItemDetails_".
            if (!string.IsNullOrEmpty(sheetNo.Trim())) {
                fileName = fileName + sheetNo.Trim() + "_";
            }
            fileName = fileName + "ItemDetails_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
            return fileName;
        }
        /// <summary>
        /// 生成导出文件的物理路径
        /// 物理路径为服务器端：应用程序发布路径/ExportFiles
        /// </summary>
        /// <returns>生成导出文件的物理路径</returns>
        public virtual string GenerateExportDir() {
            // Same folder and permissions as GetServerExportPath, but public and virtual so a
            // subclass can redirect detail exports.
            var dirPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            //如果目录不存在则创建之
            if (!Directory.Exists(dirPath)) {
                DirectoryInfo dirInfo = Directory.CreateDirectory(dirPath);
                DirectorySecurity dirSecurity = new DirectorySecurity();
                dirSecurity.AddAccessRule(new FileSystemAccessRule(@"IIS_IUSRS", FileSystemRights.Modify,
                                InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dirInfo.SetAccessControl(dirSecurity);
            }
            return dirPath;
        }
        /// <summary>
        /// 将单据明细导出数据转换为DataTable对象
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="dt">DataTable对象</param>
        /// <param name="error">执行导出的错误信息</param>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error) {
            // Precondition: sheetNo must not be null, since Trim is called on it before any check.
            if (string.IsNullOrEmpty(sheetNo.Trim())) {
                error = "导出单据编号获取失败！";
                return false;
            }

            List<FCDetailDTO> lst = FCAS.GetDetailBySheetNo(sheetNo.Trim());
            if (lst.Count == 0) {
                error = "没有查询到任何数据！";
                return false;
            }
            // Merge is needed because dt is passed by value; assigning a new table to the
            // parameter would not reach the caller, while merging adds the detail columns and rows
            // to the caller's table.
            dt.Merge(lst.ToDataTable());
            if (dt.Rows.Count == 0) {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }
        #endregion
        #region 单据打印
        public virtual ExportResponseDTO ExportSheet([FromBody] JObject data) {
            // Precondition: data must carry both sheetNo and gridFlag, since they are read before
            // the emptiness checks.
            string sheetNo = data["sheetNo"].ToString();
            string gridFlag = data["gridFlag"].ToObject<string>();
            string fileName = string.Empty;
            ExportResponseDTO response = new ExportResponseDTO();
            if (string.IsNullOrEmpty(sheetNo)) {
                response.success = false;
                response.filePath = string.Empty;
                response.message = string.Format(Message.ArgNull, "sheetNo");
                return response;
            }
            if (string.IsNullOrEmpty(gridFlag)) {
                response.success = false;
                response.filePath = string.Empty;
                response.message = string.Format(Message.ArgNull, "gridFlag");
                return response;
            }

            string sheeNos = sheetNo.Trim();
            List<string> sheetNoList = new List<string>();
            sheetNoList.Add(sheeNos);
            // Only the first header row returned is used, to build the header values.
            List<FCMasterDTO> headers = FCAS.GetMasters(sheetNoList);

            List<FCDetailDTO> lstDetail = FCAS.GetDetailBySheetNo(sheetNo.Trim());
            if (lstDetail != null && lstDetail.Count>0) {
                // The footer rows from GetFooterDTO are appended after the detail rows, so they
                // are exported as the last rows of the table.
                List<FCDetailDTO> footer = FCAS.GetFooterDTO(lstDetail);
                lstDetail = lstDetail.Concat(footer).ToList();
            }
            DataTable headerData = headers.ToDataTable();
            if (headerData.Rows.Count == 0) {
                response.success = false;
                response.filePath = string.Empty;
                response.message = "没有查询到单据头数据";
                return response;
            }
            var headerDic = new Dictionary<string, string>();
            foreach (DataColumn col in headerData.Columns) {
                // Every header value is kept as text, keyed by column name, for the header area of
                // the sheet.
                headerDic.Add(col.ColumnName, headerData.Rows[0][col.ColumnName].ToString());
            }

            var inout_flag = SIConverter.TryInt(headerData.Rows[0]["inout_flag"]);
            // An inout_flag of -1 is labelled "应收款"; any other value, including one TryInt could
            // not read, is labelled "应付款".
            headerDic.Add("inout_name", inout_flag == -1 ? "应收款" : "应付款");
            DataTable detailData = lstDetail.ToDataTable();
            if (detailData.Rows.Count == 0) {
                response.success = false;
                response.filePath = string.Empty;
                response.message = "没有查询到单据明细数据";
                return response;
            }
            string dirPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            string physicalFileName = string.Empty;
            string clientFileName = string.Empty;
            //如果目录不存在则创建之
            if (!Directory.Exists(dirPath)) {
                DirectoryInfo dirInfo = Directory.CreateDirectory(dirPath);
                DirectorySecurity dirSecurity = new DirectorySecurity();
                dirSecurity.AddAccessRule(new FileSystemAccessRule(@"IIS_IUSRS", FileSystemRights.Modify,
                                InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dirInfo.SetAccessControl(dirSecurity);
            }

            // File name pattern: trimmed sheet number, an underscore, then yyyy-MM-dd_HHmmss, with
            // .xls added below.
            fileName = sheetNo.Trim() + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            physicalFileName = dirPath + "\\" + fileName + ".xls";
            clientFileName = "ExportFiles/" + fileName + ".xls";
            if (!IsFileInDirectory(dirPath, physicalFileName)) {
                response.success = false;
                response.filePath = string.Empty;
                response.message = "单据编号无效！";
                return response;
            }

            if (headerData.Rows.Count > 0 && detailData.Rows.Count > 0) {
                //数据源转换成导出格式
                GridCommonAppService gridServ = new GridCommonAppService();
                // The sheet type is the first two characters of the untrimmed sheet number.
                var sheetType = sheetNo.Substring(0, 2);
                var gridCols = gridServ.LoadGridColumns(gridFlag, sheetType, this.CurrentOperId);

                if (gridCols == null || gridCols.Count <= 0) {
                    response.success = false;
                    response.filePath = string.Empty;
                    response.message = "没有查询到单据列设置的数据";
                    return response;
                }

                DataTable dt = new DataTable();
                foreach (var c in gridCols) {
                    DataColumn col = new DataColumn(c.field);
                    // The column type follows the formatter of the first grid column with this
                    // field. The numeric formatters make it a decimal column and every other
                    // column keeps the default string type.
                    switch ((gridCols.Where(t => t.field == col.ColumnName).Select(t => t.formatter).FirstOrDefault())) {
                        case "qty":
                        case "amount":
                        case "price":
                        case "rate":
                            col.DataType = Type.GetType("System.Decimal");
                            break;
                        default:
                            break;
                    }
                    dt.Columns.Add(col);
                }
                for (int i = 0; i < detailData.Rows.Count; i++) {
                    DataRow dr = dt.NewRow();
                    foreach (DataColumn col in dt.Columns) {
                        // Every grid field must be a column of the detail table, because the value
                        // is looked up by that name for every row.
                        string fmt = gridCols.Where(c => c.field == col.ColumnName).Select(c => c.formatter).FirstOrDefault();
                        if (fmt != null && !string.IsNullOrEmpty(fmt)) {
                            object val;
                            // Formats the value as text first, using the sheet's format settings.
                            GetConvertToFmtInfo(fmt, detailData.Rows[i][col.ColumnName], out val);
                            //对于数值类型，解决导出后无法根据单元格格式类型对齐的问题
                            switch (fmt) {
                                case "qty":
                                case "amount":
                                case "price":
                                case "rate":
                                    double n = 0;
                                    if (val != null) {
                                        // Numeric text is parsed back into a double so the cell
                                        // holds a number and aligns as one. An empty result, such
                                        // as from a DBNull amount, fails to parse and becomes 0.
                                        double.TryParse(val.ToString(), out n);
                                        val = n;
                                    }
                                    break;
                            }
                            dr[col.ColumnName] = val;
                        } else {
                            // Columns without a formatter copy the detail value unchanged.
                            dr[col.ColumnName] = detailData.Rows[i][col.ColumnName];
                        }
                    }
                    if (dr != null)
                        dt.Rows.Add(dr);
                }

                var exportCols = new List<ExcelColumn>();
                foreach (var c in gridCols) {
                    // Renames the export column to its display title, while the ExcelColumn entry
                    // keeps the original field and formatter for the writer.
                    dt.Columns[c.field].ColumnName = c.title;

                    var col = new ExcelColumn();
                    col.title = c.title;
                    col.field = c.field;
                    col.formatter = c.formatter;
                    col.orderIndex = c.orderIndex;

                    exportCols.Add(col);
                }

                // Supplies the cell format strings keyed by formatter name, matching the formatter
                // values on exportCols.
                var exportDateType = CreateExcelColumnStyleDic();

                ExcelHelper.GenerateExcel(headerDic, dt, exportCols, exportDateType, physicalFileName);
                response.success = true;
                response.filePath = clientFileName;
                response.message = string.Empty;
                return response;
            }

            response.success = false;
            response.filePath = string.Empty;
            response.message = "没有查询到任何数据";
            return response;
        }
        /// <summary>
        /// Only the formatters listed here reformat the value. Any other formatter keeps the value
        /// as it is.
        /// </summary>
        public void GetConvertToFmtInfo(string fmt, object colVal, out object returnColVal) {
            string strFmt = "";
            returnColVal = colVal;

            // "outOfDate" uses the same date format as "date". DBNull becomes an empty string for
            // every formatter listed here.
            switch (fmt) {
                case "qty":
                    strFmt = this._sheetAS.QtyFormat;
                    returnColVal = colVal == DBNull.Value ? "" : (Convert.ToDouble(colVal).ToString(strFmt));

                    break;
                case "amount":
                    strFmt = this._sheetAS.AmountFormat;
                    returnColVal = colVal == DBNull.Value ? "" : (Convert.ToDouble(colVal).ToString(strFmt));

                    break;
                case "price":
                    strFmt = this._sheetAS.PriceFormat;
                    returnColVal = colVal == DBNull.Value ? "" : (Convert.ToDouble(colVal).ToString(strFmt));

                    break;
                case "date":
                case "outOfDate":
                    strFmt = this._sheetAS.DateFormat;
                    returnColVal = colVal == System.DBNull.Value ? "" : (Convert.ToDateTime(colVal).ToString(strFmt));
                    break;
                case "rate":
                    strFmt = this._sheetAS.RateFormat;
                    returnColVal = colVal == DBNull.Value ? "" : (Convert.ToDouble(colVal).ToString(strFmt));
                    break;
            }
        }
        #region 单据打印数据格式化
        public Dictionary<string, string> CreateExcelColumnStyleDic() {
            // Keys match the grid formatter names. "date", "outOfDate", "qty", "amount", "price"
            // and "rate" take their formats from the sheet service, while "datetime", "percent"
            // and "dateNotBySetting" use fixed patterns.
            return new Dictionary<string, string>() {
                {"date", this._sheetAS.DateFormat},
                {"datetime", "yyyy-MM-dd HH:mm:ss"},
                {"outOfDate", this._sheetAS.DateFormat},
                {"qty", this._sheetAS.QtyFormat},
                {"amount", this._sheetAS.AmountFormat},
                {"price", this._sheetAS.PriceFormat},
                {"rate", this._sheetAS.RateFormat},
                {"percent", "0.00%"},
                {"dateNotBySetting", "yyyy-MM-dd"}
            };
        }
        #endregion
        #endregion
    }
}
