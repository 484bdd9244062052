/*
 * Handles the Web API side of the supplier fee sheet for the FM_FeeHold.aspx module: it builds
 * list filters and sort keys, exposes sheet settings, looks up one supplier, and writes Excel
 * exports. The list query and ExportQuery share the filter built by CreateWhereExpression, so the
 * approval, supplier, amount, branch-grant and supermarket restrictions apply both on screen and
 * in the export. All three exports follow the same path: load rows through the sheet application
 * service, turn them into a DataTable, reshape and rename columns from the operator's grid column
 * settings, then write an .xls or .xlsx under ~/ExportFiles and return its relative URL. Number
 * and date formats come from the service's format properties.
 */
namespace EVMETOR.ESHOP5.WebApi.Fim
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Web;
    using System.Web.Http;
    using EVMETOR.ESHOP5.Common;
    using Domain.Pur.Contract;
    using Domain.Pur.Implement;
    using Entity;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application;
    using EVMETOR.ESHOP5.Application.Fim;
    using EVMETOR.ESHOP5.Infrastructure.Repositories;

    /// <summary>
    /// 供应商费用单.<br />
    /// 对应模块：FM_FeeHold.aspx
    /// </summary>
    public class FGController : BaseSheetController<FGMasterDTO, FGDetailDTO, FGOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        /// <summary>
        /// The base controller keeps this service as BaseAS. FGAS casts it back, so the service
        /// passed here must stay an FGAppSerivce or every FGAS call will throw an
        /// InvalidCastException.
        /// </summary>
        public FGController() : base(new FGAppSerivce()) { }

        /// <summary>
        /// Typed view of BaseAS, used for calls that exist only on FGAppSerivce:
        /// GetDetailBySheetNo, GetMasters and GetFooterDTO.
        /// </summary>
        protected FGAppSerivce FGAS => (FGAppSerivce)BaseAS;

        /// <summary>
        /// 获取查询表达式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_charge_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the base filters and then adds more. Every expression in the returned
            // list must hold for a row to be kept.
            var whereExps = base.CreateWhereExpression(data);

            //已审核
            bool approved;
            // Only a value that bool.TryParse accepts ("true" or "false" in any case) adds a
            // condition. A missing or unparsable value leaves approval unfiltered, so rows with
            // either flag are returned.
            if (bool.TryParse(data["approved"]?.ToString(), out approved))
            {
                if (approved)
                {
                    whereExps.Add(x => x.approve_flag == "1");
                }
                else
                {
                    whereExps.Add(x => x.approve_flag != "1");
                }
            }

            //供应商
            if (data["customerNo"] != null)
            {
                string customerNo = data["customerNo"].ToObject<string>();
                // An empty customerNo is treated the same as an absent one and adds no supplier
                // filter.
                if (!string.IsNullOrEmpty(customerNo))
                {
                    whereExps.Add(m => m.supcust_no == customerNo);
                }
            }

            //单据总额
            if (data["sheetAmt"] != null)
            {
                string sheetAmt = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = 0;
                // Only a positive amount filters. For example, sheetAmt "500" keeps rows whose
                // sheet_amt is not null and is strictly greater than 500. "0", a negative value or
                // text that does not parse adds nothing.
                if (decimal.TryParse(sheetAmt, out sheetAmtm) && sheetAmtm > 0)
                {
                    whereExps.Add(e => e.sheet_amt != null && e.sheet_amt > sheetAmtm);
                }
            }

            //操作员不是1001时，只能看本门店授权的供应商
            if (CurrentOperId != "1001")
            {
                // Every operator id other than "1001" is limited to suppliers granted to a branch.
                // The branch is read through a new EvmetorRepository, separate from the sheet
                // service.
                var repository = new EvmetorRepository();
                var branch = repository.t_bd_branch_info.Where(x => x.branch_no == CurrentBranchNo).FirstOrDefault();
                var iSupcust = repository.t_bd_supcust_info;
                List<string> lstSupcust = new List<string> { };
                // If the current branch is not found, lstSupcust stays empty, and the Contains
                // filter added below then matches no row at all.
                if (branch != null)
                {
                    // A branch with trade_type "1" uses its own branch_no as the grant key.
                    // Otherwise a branch_header other than "0000" is used as the key. If neither
                    // holds, the query falls to the "0000" grant below. Only records with
                    // supcust_flag "S" are taken.
                    if (branch.trade_type == "1" || branch.branch_header != "0000")
                    {
                        string _branchHeader = branch.trade_type == "1" ? branch.branch_no : branch.branch_header;
                        // DefaultIfEmpty("") turns an empty result into a one-item list holding
                        // "". The filter then matches only sheets whose supcust_no equals ""
                        // instead of working on an empty list.
                        lstSupcust = iSupcust.Where(x => x.branch_grant == _branchHeader && x.supcust_flag=="S").Select(x => x.supcust_no).DefaultIfEmpty("").ToList();
                    }
                    else
                    {
                        lstSupcust = iSupcust.Where(x => x.branch_grant == "0000" && x.supcust_flag == "S").Select(x => x.supcust_no).DefaultIfEmpty("").ToList();
                    }
                }
                //权限
                whereExps.Add(x => lstSupcust.Contains(x.supcust_no));
            }
            //超市权限
            IList<string> supplierNo = this.SupermarketWhereExpression();
            // Added only when SupermarketWhereExpression returns at least one supplier number. A
            // null or empty list adds no restriction.
            if (supplierNo != null && supplierNo.Count > 0)
            {
                whereExps.Add(f => supplierNo.Contains(f.supcust_no));
            }
            return whereExps;
        }

        /// <summary>
        /// Maps the grid's sort field name to a key selector on FGOrderDTO. The caller passes this
        /// selector and asc on to GetOrders.
        /// </summary>
        protected override Expression<Func<FGOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<FGOrderDTO, object>> orderbyWhere = null;

            string sortField = (data["sort"] != null) ? data["sort"].ToObject<string>() : "";
            string order = (data["order"] != null) ? data["order"].ToObject<string>() : "";
            // asc is true only for the exact lowercase string "asc". "ASC", "desc" or a missing
            // order all give descending.
            asc = order == "asc";
            if (!string.IsNullOrEmpty(sortField))
            {
                switch (sortField)
                {
                    case "sheet_no":
                        orderbyWhere = (e => e.sheet_no);
                        break;
                    case "approved":
                        orderbyWhere = (e => new { e.approved });
                        break;
                    case "oper_name":
                        orderbyWhere = (e => e.oper_name);
                        break;
                    case "sup_name":
                        orderbyWhere = (e => e.sup_name);
                        break;
                    case "oper_date":
                        orderbyWhere = (e => new { e.oper_date });
                        break;
                    case "sheet_amt":
                        orderbyWhere = (e => new { e.sheet_amt });
                        break;
                }
            }

            // Returns null when sort is empty or is not one of the six listed fields, so the
            // caller gets no sort key in those cases.
            return orderbyWhere;
        }

        /// <summary>
        /// 构建单据系统设置
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // Runs the base settings first, then appends five sheet options read from the sheet
            // service. JObject.Add throws if a property with the same name already exists, so the
            // base must not add any of these names.
            base.BuildSubOrderSystemSetting(setting);
            //在此处初始化业务模块的设置
            setting.Add(new JProperty("printAfterApprove", this._sheetAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", this._sheetAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", this._sheetAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("printBranch", this._sheetAS.PrintBranch));
            setting.Add(new JProperty("autoSave", this._sheetAS.AutoSave));
        }

        /// <summary>
        /// Validates data and supcust_no, then returns SupplyService.GetSupply for that number. On
        /// the normal path success is left as the new DTO set it. Any exception is turned into
        /// success = false with the exception message and null data.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<t_bd_supcust_info> QuerySupinfo([FromBody] JObject data)
        {
            QueryOneResponseDTO<t_bd_supcust_info> result = new QueryOneResponseDTO<t_bd_supcust_info>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["supcust_no"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "supcust_no");
                    return result;
                }

                ISupplyService suppAS = new SupplyService();
                string supcust_no = data["supcust_no"].ToObject<string>();
                // ToObject<string> turns a JSON null value into a null string, which is passed to
                // GetSupply unchanged.
                result.data = suppAS.GetSupply(supcust_no);

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                result.data = null;
                return result;
            }
        }

        #region 导出需求==供应商费用单
        /// <summary>
        /// 单据列表的导出
        /// <para>需求文档：该功能后台直接处理逻辑，不使用webService接口</para>
        /// </summary>
        /// <param name="data">导出菜单时传来的数据</param>
        /// <returns>导出文件服务器路径</returns>
        [HttpPost]
        public virtual ExportResponseDTO ExportQuery([FromBody] JObject data)
        {
            // Exports the sheet list that matches the same filters and sort as the list query. Any
            // exception is caught and returned as success = false with the exception's message.
            ExportResponseDTO result = new ExportResponseDTO();
            try
            {
                #region 验证导出条件
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["gridFlag"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "gridFlag");
                    return result;
                }
                #endregion

                string filePath = string.Empty;

                string gridFlag = data["gridFlag"].ToObject<string>();

                // Reuses the list filter and sort, so the export obeys the same operator and
                // branch restrictions as the on-screen list.
                var whereExps = CreateWhereExpression(data);
                bool asc;
                var orderbyWhere = CreateOrderByExpression(data, out asc);
                int total;
                var sheets = this._sheetAS.GetOrders(whereExps, 0, null, orderbyWhere, asc, out total);

                // Returns before anything is written to disk when no sheet matches the filters.
                if (sheets.Count() == 0)
                {
                    //为了避免导出时，查出没有数据时依旧构造文件等，增加判断
                    result.success = false;
                    result.filePath = string.Empty;
                    result.message = "没有数据导出！";
                    return result;
                }

                DataTable dt = sheets.ToDataTable();

                #region 格式化表包含的字段，过滤，排序等
                // FormatExportQueryData looks columns up by their field names. It must run before
                // FilterExportCols, which renames kept columns to their display titles. In the
                // reverse order, neither the formatter lookup nor the reordering would find any
                // column.
                this.FormatExportQueryData(gridFlag, dt);
                #endregion

                #region 过滤出根据配置选择的字段，并按配置的顺序排序
                this.FilterExportCols(data, gridFlag, dt);
                #endregion

                #region 创建Excel
                Dictionary<string, JToken> conditions = new Dictionary<string, JToken>();
                conditions.Add("queryGridName", "供应商费用");
                // The report name here becomes the prefix of the generated file name, because
                // CreateExcel reads it from the queryGridName key.
                filePath = CreateExcel(dt, conditions);
                #endregion

                result.success = true;
                result.filePath = filePath;

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        #region 私有方法 ExportQuery

        /// <summary>
        /// Picks the file type from the row count: 65535 or more rows give an .xlsx through
        /// GenerateExcelXLSX, fewer give an .xls. For example, 70000 rows produce .xlsx and 300
        /// rows produce .xls. The file is written under ~/ExportFiles and its relative URL is
        /// returned. Without a queryGridName entry, the report name falls back to "单据列表".
        /// </summary>
        private string CreateExcel(DataTable dt, Dictionary<string, JToken> conditions)
        {
            //excel文件的版本
            bool is2007 = (dt.Rows.Count >= 65535);

            string reportName = conditions.ContainsKey("queryGridName") ? conditions["queryGridName"].ToObject<string>() : "单据列表";
            string fileName = CreateFileName(reportName, is2007);

            string pathServerDir = GetServerExportPath();
            string pathServer = System.IO.Path.Combine(pathServerDir, fileName);
            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX(dt, pathServer);
            }
            else
            {
                ExcelHelper.GenerateExcel(dt, pathServer);
            }
            //创建URL
            string filePath = GetClientExportFilePath(fileName);
            return filePath;
        }

        /// <summary>
        /// 获取服务器上的导出文件存放目录，如果不存在自动创建
        /// </summary>
        /// <returns></returns>
        private string GetServerExportPath()
        {
            // Resolves ~/ExportFiles on the web server and creates the folder on first use. A
            // folder that already exists is returned as is, and its permissions are not changed.
            string dir = "ExportFiles";
            string pathServerDir = HttpContext.Current.Server.MapPath("~/" + dir);
            if (!System.IO.Directory.Exists(pathServerDir))
            {
                System.IO.DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(pathServerDir);
                System.Security.AccessControl.DirectorySecurity dirSecurity = new System.Security.AccessControl.DirectorySecurity();
                // The rule grants IIS_IUSRS Modify rights with ContainerInherit and InheritOnly.
                // Under Windows ACL rules, this rule is inherited by subfolders and does not apply
                // to the folder itself.
                dirSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                    "IIS_IUSRS",
                    System.Security.AccessControl.FileSystemRights.Modify,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit,
                    System.Security.AccessControl.PropagationFlags.InheritOnly,
                    System.Security.AccessControl.AccessControlType.Allow));
                dirInfo.SetAccessControl(dirSecurity);
            }

            return pathServerDir;
        }

        /// <summary>
        /// 获取客户端访问的文件URL
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetClientExportFilePath(string fileName)
        {
            // Returns a path relative to the site root with a forward slash, for the browser to
            // request. It must use the same folder name as GetServerExportPath so the URL points
            // to the written file.
            string dir = "ExportFiles";
            string filePath = dir + "/" + fileName;
            return filePath;
        }

        /// <summary>
        /// 生成导出文件名
        /// </summary>
        /// <param name="reportName">单据类型名</param>
        /// <param name="is2007">excel版本</param>
        /// <returns></returns>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            // Produces "<reportName>_<yyyy-MM-dd_HHmmss>.xls", or ".xlsx" when is2007 is true.
            // Names differ only to the second.
            string returnName = string.Empty;
            string excel_version_txt = "xls";
            if (is2007)
            {
                excel_version_txt = "xlsx";
            }
            returnName += String.Format("{0}_{1}." + excel_version_txt, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            return returnName;
        }

        /// <summary>
        /// 过滤单据列表导出的列
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sheetNo"></param>
        /// <param name="dt"></param>
        private void FilterExportCols([FromBody] JObject data, string sheetNo, DataTable dt)
        {
            // Keeps only the columns that the operator's grid settings list, and renames each kept
            // column to its configured title. Does nothing when gridFlag is absent.
            if (data["gridFlag"] != null)
            {
                string gridFlag = data["gridFlag"].ToObject<string>();

                string moduleFlag = string.Empty;
                // A non-empty sheetNo wins: its first two characters become the module flag, so it
                // must be at least two characters long. When sheetNo is empty, the first two
                // characters of gridFlag are used, but only if gridFlag has at least two
                // characters. ExportQuery passes gridFlag in the sheetNo position.
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    //一般列表导出的GridFlag为空，用单号前2位判断
                    moduleFlag = sheetNo.Substring(0, 2);
                }
                else if (gridFlag.Length >= 2)
                {
                    moduleFlag = gridFlag.Substring(0, 2);
                }

                GridCommonAppService commAS = new GridCommonAppService();
                List<GridColumnDTO> cols = commAS.LoadGridColumns(gridFlag, moduleFlag, CurrentOperId);

                List<string> removeCols = new List<string>(); //移除的DataTable的列名
                #region 筛选出有用的列
                // Column names are compared case-insensitively with the configured field names.
                // For example, a DataTable column "Sheet_No" matches the field "sheet_no".
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    string colName = dt.Columns[i].ColumnName.ToLower();
                    if (cols.Count(t => t.field.ToLower() == colName) == 0)
                    {
                        removeCols.Add(dt.Columns[i].ColumnName);
                    }
                    else//替换为中文列名
                    {
                        GridColumnDTO _col = cols.Where(t => t.field.ToLower() == colName).FirstOrDefault();
                        if (_col != null)
                        {
                            dt.Columns[i].ColumnName = _col.title;//替换为中文列名
                        }
                    }
                }
                // Unmatched columns are removed only after the loop ends, because removing them
                // inside the index loop would shift later columns and skip some of them.
                foreach (string colName in removeCols)
                {
                    dt.Columns.Remove(colName);
                }
                #endregion
            }
        }

        /// <summary>
        /// 格式化查询表格数据
        /// </summary>
        /// <param name="gridFlag">列表标识</param>
        /// <param name="dt"></param>
        protected void FormatExportQueryData(string gridFlag, DataTable dt)
        {
            // Reorders the table to follow the grid configuration, then replaces the raw values in
            // formatter columns with display text through GetFormatColInfoForQueryGrid.
            GridCommonAppService commAS = new GridCommonAppService();
            // gridFlag must be empty or at least two characters long. A one-character flag makes
            // Substring throw, and ExportQuery's catch turns that into a failed response.
            string moduleFlag = string.IsNullOrEmpty(gridFlag) ? "" : gridFlag.Substring(0, 2);
            //需要排序
            List<GridColumnDTO> cols = commAS.LoadGridColumns(gridFlag, moduleFlag, CurrentOperId);
            //存字典
            Dictionary<string, string> formatterDic = new Dictionary<string, string>();
            //列序数
            int tempCol = 0;
            // Each configured field that exists in the table is moved to the next position, in
            // configuration order. With fields [b, a], for example, a table with columns a, b, c
            // ends up as b, a, c. Columns not in the configuration stay after the configured ones.
            foreach (GridColumnDTO col in cols)
            {
                if (dt.Columns[col.field] != null)//表里含有该列
                    dt.Columns[col.field].SetOrdinal(tempCol++);
                //放在字典里
                if (!string.IsNullOrEmpty(col.formatter))
                {
                    // Dictionary.Add throws if two configured columns with formatters share the
                    // same field name.
                    formatterDic.Add(col.field, col.formatter);
                }
            }
            //替换导出数据
            var columns = dt.Columns;
            // Matching uses the trimmed column name against the unchanged field keys, so column
            // names must match the field names exactly apart from surrounding spaces.
            for (int i = 0; i < columns.Count; i++)
            {
                if (formatterDic.ContainsKey(columns[i].ColumnName.Trim()))
                {
                    string fmt = formatterDic[columns[i].ColumnName.Trim()];
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        dt.Rows[j][columns[i].ColumnName.Trim()] = GetFormatColInfoForQueryGrid(fmt, dt.Rows[j][columns[i].ColumnName.Trim()]);
                    }
                }
            }
        }

        /// <summary>
        /// Turns one cell value into display text for the list export. The formatter name chooses
        /// the rule, and any unknown formatter returns the value unchanged.
        /// </summary>
        protected virtual object GetFormatColInfoForQueryGrid(string fmt, object colVal)
        {
            string _numFmt = "";
            object _returnVal = colVal;

            switch (fmt)
            {
                case "qty":
                    _numFmt = this._sheetAS.QtyFormat;
                    if (colVal != DBNull.Value)
                    {
                        double colvalue = Convert.ToDouble(colVal);
                        _returnVal = colvalue.ToString(_numFmt);
                    }
                    else
                    {
                        _returnVal = "";
                    }
                    break;
                case "amount":
                    _numFmt = this._sheetAS.AmountFormat;
                    _returnVal = (colVal == DBNull.Value) ? "" : Convert.ToDouble(colVal).ToString(_numFmt);
                    break;
                case "price":
                    _numFmt = this._sheetAS.PriceFormat;
                    _returnVal = (colVal == DBNull.Value) ? "" : Convert.ToDouble(colVal).ToString(_numFmt);
                    break;
                case "date":
                    _numFmt = this._sheetAS.DateFormat;
                    _returnVal = (colVal == DBNull.Value) ? "" : Convert.ToDateTime(colVal).ToString(_numFmt);
                    break;
                case "rate":
                    _numFmt = this._sheetAS.RateFormat;
                    _returnVal = (colVal == DBNull.Value) ? "" : Convert.ToDouble(colVal).ToString(_numFmt);
                    break;
                case "approved":
                    // TryStr is given the fallback "false". Any value whose lowercase text is not
                    // "false" is shown as 已审核: "true", "1" and "False " with a trailing space all
                    // show as 已审核.
                    string approved = (SIConverter.TryStr(colVal, "false").ToLower() == "false") ? "未审核" : "已审核";
                    _returnVal = approved;
                    break;
                //门店销售单
                case "orderStatus":
                    // This switch has no default case, so a status outside 0 to 3, such as "7",
                    // leaves the original value in the cell.
                    switch (SIConverter.TryStr(colVal, "0"))
                    {
                        case "0":
                            _returnVal = "待处理";
                            break;
                        case "1":
                            _returnVal = "部分处理";
                            break;
                        case "2":
                            _returnVal = "已处理";
                            break;
                        case "3":
                            _returnVal = "终止";
                            break;
                    }
                    break;
                //批发销售发货单
                case "diOrderStatus":
                    // Unlike orderStatus, a code outside 0 to 5 becomes an empty string.
                    switch (SIConverter.TryStr(colVal, "0"))
                    {
                        //批发销售发货单
                        case "0":
                            _returnVal = "待处理";
                            break;
                        case "1":
                            _returnVal = "部分发货";
                            break;
                        case "2":
                            _returnVal = "全部发货";
                            break;
                        case "3":
                            _returnVal = "部分收货";
                            break;
                        case "4":
                            _returnVal = "全部收货";
                            break;
                        case "5":
                            _returnVal = "终止";
                            break;
                        default:
                            _returnVal = "";
                            break;
                    }
                    break;
                case "doCheckFlag":
                    // Any code other than 0 or 1, including 2, shows as 无需复核.
                    switch (SIConverter.TryStr(colVal, "0"))
                    {
                        case "0":
                            _returnVal = "未复核";
                            break;
                        case "1":
                            _returnVal = "已复核";
                            break;
                        case "2":
                            _returnVal = "无需复核";
                            break;
                        default:
                            _returnVal = "无需复核";
                            break;
                    }
                    break;
                default:
                    _returnVal = colVal;
                    break;
            }
            return _returnVal;
        }

        #endregion

        /// <summary>
        /// 单号列表是导出明细
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual ExportResponseDTO ExportDetail([FromBody] JObject data)
        {
            // Exports the detail lines of a single sheet, with a totals row, to an .xls file.
            // Unlike ExportQuery, nothing here catches exceptions: a missing sheetNo or an
            // unparsable amount reaches the Web API pipeline as an error instead of a failed
            // ExportResponseDTO.
            string sheetNo = ((JValue)data["sheetNo"]).ToString();
            string error = string.Empty;
            ExportResponseDTO response = new ExportResponseDTO();

            System.Data.DataTable dt = new System.Data.DataTable();
            // The helper fills dt in place and reports failure through error. This covers a blank
            // sheet number or a sheet with no detail lines.
            var success = Convert2ItemDetailExportDataTable(sheetNo, dt, ref error);
            if (!success)
            {
                response.success = false;
                response.filePath = string.Empty;
                response.message = error;
                return response;
            }

            // Columns are renamed to their configured titles here, so the totals code below must
            // use the titles, not the field names.
            FilterExportCols(data, sheetNo, dt);

            if (dt.Rows.Count == 0)
            {
                response.success = false;
                response.filePath = string.Empty;
                response.message = "没有查询到任何数据";
                return response;
            }
            //计算合计
            decimal _fee = 0;
            // Depends on the grid configuration giving columns the titles 费用金额 and 费用代码. Each
            // amount goes through decimal.Parse, so an empty or DBNull cell throws. For example,
            // rows of 10.5 and 4.5 give a total of 15.0.
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                _fee += decimal.Parse(dr["费用金额"].ToString());
            }
            // The totals row fills only the amount and code columns. All other cells stay DBNull.
            DataRow dr1 = dt.NewRow();
            dr1["费用金额"] = _fee;
            dr1["费用代码"] = "合计";

            dt.Rows.Add(dr1);
            string fileName = GenerateItemDetailsExportFileName(sheetNo);
            string dir = GenerateExportDir();
            // The server path uses a backslash and the URL uses a forward slash. Both are built
            // from the same fileName, so they point to the same file.
            string path = dir + "\\" + fileName;
            string filePath = "ExportFiles/" + fileName;
            // The trimmed sheetNo is part of the file name. If it contains path segments that
            // resolve outside the export folder, the export stops here and reports the sheetNo
            // argument.
            if (!IsFileInDirectory(dir, path))
            {
                response.success = false;
                response.filePath = string.Empty;
                response.message = string.Format(Message.ArgNull, "sheetNo");
                return response;
            }

            // Always writes an .xls file, whatever the row count.
            EVMETOR.ESHOP5.Common.ExcelHelper.GenerateExcel(dt, path);
            response.success = true;
            response.filePath = filePath;
            response.message = string.Empty;
            return response;
        }

        /// <summary>
        /// Resolves both paths to full form and compares the directory of path with dir, ignoring
        /// case and trailing separators. For example, dir "D:\site\ExportFiles" with
        /// "D:\site\ExportFiles\a.xls" gives true, while "D:\site\ExportFiles\..\a.xls" resolves to
        /// "D:\site" and gives false. A file inside a subfolder also gives false.
        /// </summary>
        private static bool IsFileInDirectory(string dir, string path)
        {
            string baseDir = System.IO.Path.GetFullPath(dir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            string fileDir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
            return fileDir != null && string.Equals(fileDir.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar), baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds "供应商费用单_&lt;sheetNo&gt;_&lt;yyyy-MM-dd_HHmmss&gt;.xls". A blank sheetNo drops
        /// that segment and its underscore. A null sheetNo throws at Trim.
        /// </summary>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {

            string sheet_no = "供应商费用单_";

            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                sheet_no = sheet_no + sheetNo.Trim() + "_";
            }

            sheet_no = sheet_no + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
            return sheet_no;
        }

        /// <summary>
        /// Performs the same folder creation and permission setup as GetServerExportPath, but is
        /// public and virtual so a derived controller can change the location.
        /// </summary>
        public virtual string GenerateExportDir()
        {
            string dir = "ExportFiles";

            string path = HttpContext.Current.Server.MapPath("~/" + dir);
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(path);
                System.Security.AccessControl.DirectorySecurity dirSecurity = new System.Security.AccessControl.DirectorySecurity();
                dirSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                    "IIS_IUSRS",
                    System.Security.AccessControl.FileSystemRights.Modify,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit,
                    System.Security.AccessControl.PropagationFlags.InheritOnly,
                    System.Security.AccessControl.AccessControlType.Allow));
                dirInfo.SetAccessControl(dirSecurity);
            }

            return path;
        }

        /// <summary>
        /// Fills the caller's table with the sheet's detail lines and returns false with a message
        /// instead of throwing for a blank sheet number or no lines. The two empty checks cover an
        /// empty list and a conversion that yields no rows.
        /// </summary>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, System.Data.DataTable dt, ref string error)
        {
            #region 验证

            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            #endregion

            //获取body
            var list = FGAS.GetDetailBySheetNo(sheetNo.Trim());
            if (list.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // Merge copies both the schema and the rows into the caller's table, so an empty table
            // passed in comes back with the detail columns.
            dt.Merge(list.ToDataTable());

            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }
        /// <summary>
        /// 导出供应商单据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual ExportResponseDTO ExportSheet([FromBody] JObject data)
        {
            // Exports one sheet as a formatted report. Header fields become report parameters, and
            // detail lines plus footer rows become a table whose columns, types and titles follow
            // the grid configuration for gridFlag.
            string sheetNo = ((JValue)data["sheetNo"]).ToString();
            string gridFlag = data["gridFlag"].ToObject<string>();
            string filepath = string.Empty;
            ExportResponseDTO result = new ExportResponseDTO();

            #region 验证导出条件
            if (string.IsNullOrEmpty(sheetNo))
            {
                result.success = false;
                result.filePath = string.Empty;
                result.message = string.Format(Message.ArgNull, "sheetNo");
                return result;
            }

            if (string.IsNullOrEmpty(gridFlag))
            {
                result.success = false;
                result.filePath = string.Empty;
                result.message = string.Format(Message.ArgNull, "gridFlag");
                return result;
            }
            #endregion
            #region 赋值数据
            List<string> sheetNos = new List<string>();
            sheetNos.Add(sheetNo.Trim());
            // Only one sheet number is requested, so the later code reads only the first header
            // row.
            List<FGMasterDTO> headers = FGAS.GetMasters(sheetNos);
            List<FGDetailDTO> bodys = FGAS.GetDetailBySheetNo(sheetNo.Trim());
            if (bodys != null && bodys.Count > 0)
            {
                // Footer rows are computed from the detail lines and appended after them. They are
                // skipped when there are no details, and the empty table then ends the export
                // below.
                List<FGDetailDTO> footers = FGAS.GetFooterDTO(bodys);
                bodys = bodys.Concat(footers).ToList();
            }
            #endregion

            //导出Header
            DataTable dt_Market = headers.ToDataTable();
            if (dt_Market.Rows.Count == 0)
            {
                result.success = false;
                result.filePath = string.Empty;
                result.message = "没有查询到单据头数据";
                return result;
            }

            //参数转DIC
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            foreach (System.Data.DataColumn column in dt_Market.Columns)
            {
                // Every header column becomes a string parameter keyed by its column name, taken
                // from the first row only.
                parameters.Add(column.ColumnName, dt_Market.Rows[0][column.ColumnName].ToString());
            }
            int inout_flag = SIConverter.TryInt(dt_Market.Rows[0]["inout_flag"]);
            // An inout_flag of -1 gives 应收款. Every other value, including a missing or
            // unconvertible one, gives 应付款.
            parameters.Add("inout_name", inout_flag == -1 ? "应收款" : "应付款");

            //导出单据
            DataTable table = bodys.ToDataTable();
            if (table.Rows.Count == 0)
            {
                result.success = false;
                result.filePath = string.Empty;
                result.message = "没有查询到单据明细数据";
                return result;
            }

            // Performs the same folder creation and IIS_IUSRS permission setup as
            // GenerateExportDir, repeated inline.
            string pathServerDir = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(pathServerDir))
            {
                System.IO.DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(pathServerDir);
                System.Security.AccessControl.DirectorySecurity dirSecurity = new System.Security.AccessControl.DirectorySecurity();
                dirSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                    "IIS_IUSRS",
                    System.Security.AccessControl.FileSystemRights.Modify,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit,
                    System.Security.AccessControl.PropagationFlags.InheritOnly,
                    System.Security.AccessControl.AccessControlType.Allow));
                dirInfo.SetAccessControl(dirSecurity);
            }
            // The file name is the trimmed sheet number plus a timestamp to the second, so its
            // path is checked against the folder before anything is written.
            string file_name = sheetNo.Trim() + "_" + System.DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            filepath = pathServerDir + "\\" + file_name + ".xls";
            //返回文件相对路径，作为url访问
            string filename = "ExportFiles/" + file_name + ".xls";
            if (!IsFileInDirectory(pathServerDir, filepath))
            {
                result.success = false;
                result.filePath = string.Empty;
                result.message = string.Format(Message.ArgNull, "sheetNo");
                return result;
            }

            if (headers.Count > 0 && table.Rows.Count > 0)
            {
                //先创建列
                EVMETOR.ESHOP5.Application.GridCommonAppService gridAppSvr = new EVMETOR.ESHOP5.Application.GridCommonAppService();
                // The module flag is the first two characters of the sheet number, so sheetNo must
                // be at least two characters long.
                string moduleType = sheetNo.Substring(0, 2);
                List<GridColumnDTO> gridCols = gridAppSvr.LoadGridColumns(gridFlag, moduleType, CurrentOperId);
                if (gridCols == null || gridCols.Count <= 0)
                {
                    result.success = false;
                    result.filePath = string.Empty;
                    result.message = "没有查询到单据列设置的数据";
                    return result;
                }
                // A new table is built with exactly the configured fields, in configuration order.
                // A configured field missing from the detail table makes the row copy below throw.
                DataTable dt_Table = new DataTable();
                foreach (GridColumnDTO gridCol in gridCols)
                {
                    DataColumn col = new DataColumn(gridCol.field);
                    string fmt = gridCols.Where(c => c.field == col.ColumnName).Select(c => c.formatter).FirstOrDefault();
                    switch (fmt)
                    {
                        case "qty":
                        case "amount":
                        case "price":
                        case "rate":
                            // qty, amount, price and rate columns are typed as Decimal, so their
                            // cells must hold numbers or DBNull, not formatted text.
                            col.DataType = Type.GetType("System.Decimal");
                            break;
                    }
                    dt_Table.Columns.Add(col);
                }
                //把数据加入dt_head
                int k;
                object returnColumn;
                for (k = 0; k < table.Rows.Count; k++)
                {
                    DataRow newRow = dt_Table.NewRow();
                    foreach (DataColumn col in dt_Table.Columns)
                    {
                        string fmt = gridCols.Where(c => c.field == col.ColumnName).Select(c => c.formatter).FirstOrDefault();
                        if (fmt != null && !string.IsNullOrEmpty(fmt))
                        {
                            // The value is first rounded through its display format. For example,
                            // an amount of 12.3456 with format "0.00" becomes "12.35".
                            GetConvertToFmtInfo(fmt, table.Rows[k][col.ColumnName], out returnColumn);

                            switch (fmt)
                            {
                                case "qty":
                                case "amount":
                                case "price":
                                case "rate":
                                    // The formatted text is parsed back to a number so a Decimal
                                    // column can accept it: "12.35" becomes 12.35. A DBNull
                                    // becomes "" first, fails the parse and is stored as 0, so
                                    // empty numeric cells export as 0.
                                    double d = 0f;
                                    if (returnColumn != null)
                                    {
                                        double.TryParse(returnColumn.ToString(), out d);
                                        returnColumn = d;
                                    }
                                    break;
                            }
                            newRow[col.ColumnName] = returnColumn;
                        }
                        else
                        {
                            // Columns without a formatter copy the raw detail value unchanged.
                            // Date columns keep the formatted string from GetConvertToFmtInfo.
                            newRow[col.ColumnName] = table.Rows[k][col.ColumnName];
                        }
                    }
                    if (newRow != null)
                    {
                        dt_Table.Rows.Add(newRow);
                    }
                }

                //转换列名
                List<ExcelColumn> excelCols = new List<ExcelColumn>();
                foreach (GridColumnDTO scol in gridCols)
                {
                    // Titles replace field names only after all rows are filled, because the row
                    // loop looks columns up by field name. The ExcelColumn list keeps the field,
                    // formatter and order for the writer.
                    dt_Table.Columns[scol.field].ColumnName = scol.title;
                    ExcelColumn excelCol = new ExcelColumn();
                    excelCol.title = scol.title;
                    excelCol.field = scol.field;
                    excelCol.formatter = scol.formatter;
                    excelCol.orderIndex = scol.orderIndex;
                    excelCols.Add(excelCol);
                }

                //创建单元格格式
                Dictionary<string, string> dictionary = CreateExcelColumnStyleDic();

                // The header parameters, the renamed table, the column descriptions and the style
                // map are written together as a single .xls file.
                EVMETOR.ESHOP5.Common.ExcelHelper.GenerateExcel(parameters, dt_Table, excelCols, dictionary, filepath);
                result.success = true;
                result.filePath = filename;
                result.message = string.Empty;
                return result;
            }
            else
            {
                result.success = false;
                result.filePath = string.Empty;
                result.message = "没有查询到任何数据";
                return result;
            }
        }

        /// <summary>
        /// 获取输出前格式化
        /// </summary>
        /// <param name="fmt"></param>
        /// <param name="colVal"></param>
        /// <param name="returnColVal"></param>
        public void GetConvertToFmtInfo(string fmt, object colVal, out object returnColVal)
        {
            // Formats one value for ExportSheet. It covers only qty, amount, price, rate, date and
            // outOfDate, and any other formatter returns the value unchanged. A DBNull becomes an
            // empty string, and values that Convert cannot handle throw.
            string _numFmt = "";
            returnColVal = colVal;
            switch (fmt)
            {
                case "qty":
                    _numFmt = this._sheetAS.QtyFormat;
                    returnColVal = (colVal == DBNull.Value) ? "" : Convert.ToDouble(colVal).ToString(_numFmt);
                    break;
                case "amount":
                    _numFmt = this._sheetAS.AmountFormat;
                    returnColVal = (colVal == DBNull.Value) ? "" : Convert.ToDouble(colVal).ToString(_numFmt);
                    break;
                case "price":
                    _numFmt = this._sheetAS.PriceFormat;
                    returnColVal = (colVal == DBNull.Value) ? "" : Convert.ToDouble(colVal).ToString(_numFmt);
                    break;
                case "date":
                // outOfDate shares the date format, so both produce the same text.
                case "outOfDate":
                    _numFmt = this._sheetAS.DateFormat;
                    returnColVal = (colVal == DBNull.Value) ? "" : Convert.ToDateTime(colVal).ToString(_numFmt);
                    break;
                case "rate":
                    _numFmt = this._sheetAS.RateFormat;
                    returnColVal = (colVal == DBNull.Value) ? "" : Convert.ToDouble(colVal).ToString(_numFmt);
                    break;
            }
        }

        /// <summary>
        /// 创建单元格输出格式
        /// </summary>
        public Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            // Maps formatter names to the Excel number or date formats passed to
            // ExcelHelper.GenerateExcel. The date, outOfDate and numeric entries follow the sheet
            // settings, while datetime, percent and dateNotBySetting use fixed patterns.
            return new Dictionary<string, string>
            {
                {"date",this._sheetAS.DateFormat},
                {"datetime","yyyy-MM-dd HH:mm:ss"},
                {"outOfDate",this._sheetAS.DateFormat},
                {"qty",this._sheetAS.QtyFormat},
                {"amount",this._sheetAS.AmountFormat},
                {"price",this._sheetAS.PriceFormat},
                {"rate",this._sheetAS.RateFormat},
                {"percent","0.00%"},
                {"dateNotBySetting","yyyy-MM-dd"},
            };
        }
        #endregion
    }
}
