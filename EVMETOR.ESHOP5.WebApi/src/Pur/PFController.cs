/*
 * Serves the web API for one kind of purchase/delivery sheet (物配出货单). It does this by filling in
 * hooks of a generic sheet controller: sort keys, query filters, price completion, export column
 * titles and extra order settings. ExportSheet builds the master and detail tables for one sheet.
 * It shapes the detail rows by an operator-specific grid layout and writes an .xls file under
 * ExportFiles. QuerySheetNoList pages through sheet numbers. Both export and listing rely on
 * CreateGrantBranchForVoucher to limit rows to the branches the current login may see.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.WebApi.Common;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// 物配出货单
    /// </summary>
    public class PFController : PFBusinessController<PFMasterDTO, PFDetailDTO, PFOrderDTO, t_pf_sheet_master, t_pf_sheet_detail>
    {
        /// <summary>
        /// Passes a new PFAppService to the base controller; the PFAS property below reads that
        /// same instance back.
        /// </summary>
        public PFController() : base(new PFAppService())
        { }
        /// <summary>
        /// Casts the base-held service back to PFAppService so PF-only calls such as
        /// CompletePriceInfo and QuerySheetNoList can be reached; the cast gives null if the base
        /// holds another service type.
        /// </summary>
        protected PFAppService PFAS
        {
            get { return this.PFBusAS as PFAppService; }
        }

        /// <summary>
        /// Keeps only the columns the "PFGrid" layout (area "PF", id "1001") knows for the given
        /// standard and renames each to its layout title, falling back to the trimmed field name.
        /// Unmatched names are collected first and removed afterwards, because columns cannot be
        /// removed while the collection is being enumerated. ResetTableColName runs even when no
        /// layout is found.
        /// </summary>
        protected override void GetEportTableTitle(DataTable dt, string standard)
        {
            int col_number = 0;
            var _collist = new GridCommonAppService().LoadGridColumns("PFGrid", "PF", "1001", standard);
            if (_collist != null && _collist.Count > 0)
            {
                var notExistsCol = new List<string>();
                foreach (DataColumn col in dt.Columns)
                {
                    string _fieldName = col.ColumnName.Trim();
                    var _samecol = _collist.Where(p => p.field == _fieldName).ToList();
                    if (_samecol == null || _samecol.Count < 1)
                    {
                        notExistsCol.Add(_fieldName);
                        continue;
                    }
                }
                if (notExistsCol != null && notExistsCol.Count > 0)
                {
                    notExistsCol.ForEach(p =>
                    {
                        dt.Columns.Remove(p);
                    });
                }
                foreach (DataColumn col in dt.Columns)
                {
                    string _fieldName = col.ColumnName.Trim();
                    string _title = _collist.Where(a => a.field == _fieldName).Select(a => a.title).FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(_title))
                    {
                        col.ColumnName = _fieldName;
                    }
                    else
                    {
                        col.ColumnName = _title;
                    }
                    col.SetOrdinal(col_number);
                    col_number++;
                }
            }
            base.ResetTableColName(dt);
        }

        /// <summary>
        /// Maps the client's sort field to a key selector. The sort is ascending only when "order"
        /// is exactly "asc"; a missing order or any other value, such as "ASC", gives descending.
        /// </summary>
        protected override Expression<Func<PFOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<PFOrderDTO, object>> _orderBy = null;
            string _sidx = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string _sord = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = _sord == "asc";
            if (!string.IsNullOrEmpty(_sidx))
            {
                switch (_sidx)
                {
                    case "sheet_no":
                        _orderBy = (e) => e.sheet_no;
                        break;
                    case "approved":
                        // Value-type fields (approved, stop_flag, oper_date) are wrapped in an
                        // anonymous object, while string fields are returned directly.
                        _orderBy = (e) => new { e.approved };
                        break;
                    case "stop_flag":
                        _orderBy = (e) => new { e.stop_flag };
                        break;
                    case "branch_name":
                        _orderBy = (e) => e.branch_name;
                        break;
                    case "sup_name":
                        _orderBy = (e) => e.sup_name;
                        break;
                    case "oper_date":
                        _orderBy = (e) => new { e.oper_date };
                        break;
                }
            }
            // Null comes back when "sort" is missing, empty or not one of the six listed keys.
            return _orderBy;
        }

        /// <summary>
        /// Adds to the base filters: approval status, branch, the explicit supplier and the
        /// supermarket supplier list.
        /// </summary>
        protected override List<Expression<Func<t_pf_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            List<Expression<Func<t_pf_sheet_master, bool>>> _where = base.CreateWhereExpression(data);

            #region 是否过滤审核状态

            if (data["approved"] != null)
            {
                // "ALL" (in any case) adds no filter. "STOP" keeps only sheets with approve_flag
                // "3". Any other value, such as "pass", drops those sheets instead.
                string _approved = data["approved"].ToObject<string>().ToUpper();
                if (_approved != "ALL")
                {
                    if (_approved == "STOP")
                    {
                        _where.Add(m => m.approve_flag == "3");
                    }
                    else
                    {
                        _where.Add(m => m.approve_flag != "3");
                    }
                }
            }

            #endregion

            #region 查询条件：门店

            if (data["branch_no"] != null)
            {
                string _branchNo = data["branch_no"].ToObject<string>().ToUpper();

                if (!string.IsNullOrEmpty(_branchNo))
                {
                    // Contains on branch_list is a substring match against the upper-cased branch
                    // number, so a sheet listing several branches matches any one of them.
                    _where.Add(m => m.branch_list.Contains(_branchNo));
                }
            }
            #endregion

            #region 查询供应商

            if (data["supplyNo"] != null)
            {
                var supply = data["supplyNo"].ToObject<string>().ToUpper();
                if (!string.IsNullOrEmpty(supply))
                {
                    // The supplier must match exactly after upper-casing; an empty value adds no
                    // filter.
                    _where.Add(m => m.supcust_no == supply);
                }
            }
            // When SupermarketWhereExpression returns supplier numbers, sheets are also limited to
            // those suppliers, alongside any explicit supplier filter above.
            var suppplierNo = this.SupermarketWhereExpression();
            if (suppplierNo != null && suppplierNo.Count > 0)
            {
                _where.Add((m) => suppplierNo.Contains(m.supcust_no));
            }

            #endregion

            return _where;
        }

        /// <summary>
        /// Creates one detail per item number in input order, with duplicates kept.
        /// PFAS.CompletePriceInfo then fills the price fields on these same objects, which are
        /// returned.
        /// </summary>
        protected override List<PFDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<PFDetailDTO> retDTO = new List<PFDetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new PFDetailDTO { item_no = p }));
            PFAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        #region 打印或导出
        /// <summary>
        /// 把表头及门店信息导出成excel
        /// </summary>
        /// <param name="flag">列设置(flag=PFPrint:表示为打印,flag=PurPrint:表示为进货打印不带损溢,flag=Price:表示为进价打印,flag=PriceNew:表示为进价打印金额保留3位小数点,flag=PurPriceNew:表示为无成本打印金额保留3位小数点,flag=PriceLong:表示为有成本长版打印金额保留3位小数点,flag=PurPriceLong:表示为无成本长版打印金额保留3位小数点,flag=PriceLongLoss:表示为有成本长版打印有损溢打印金额保留3位小数点,flag=PurPriceLongLoss:表示为无成本长版打印有损溢打印金额保留3位小数点)</param>
        /// <param name="sheetNo">单据号</param>
        /// <returns>返回文件路径</returns>
        public override ExportResponseDTO ExportSheet([FromBody]JObject data)
        {
            // sheetNo is read with ToString and flag with ToObject; both must be non-empty or a
            // failure response naming the argument is returned.
            string sheetNo = data["sheetNo"] != null ? data["sheetNo"].ToString() : null;
            string flag = data["flag"] != null ? data["flag"].ToObject<string>() : null;
            //创建文件路径
            string filePath = string.Empty;

            ExportResponseDTO _result = new ExportResponseDTO();
            if (string.IsNullOrEmpty(sheetNo))
            {
                _result.success = false;
                _result.filePath = string.Empty;
                _result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "sheetNo");
                return _result;
            }
            if (string.IsNullOrEmpty(flag))
            {
                _result.success = false;
                _result.filePath = string.Empty;
                _result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "flag");
                return _result;
            }
            // Master and detail rows are both fetched with the trimmed sheet number; only the
            // first master row feeds the header values.
            List<PFMasterDTO> masterDTOs = this.BusAS.GetMasterDTOBySheetNo(sheetNo.Trim());
            List<PFDetailDTO> detailDTOs = this.BusAS.GetDetailDTOBySheetNo(sheetNo.Trim());
            DataTable masterTable = masterDTOs.ToDataTable();
            if (masterTable.Rows.Count == 0)
            {
                _result.success = false;
                _result.filePath = string.Empty;
                _result.message = "没有查询到单据头数据";
                return _result;
            }
            var _master = new Dictionary<string, string>();
            foreach (DataColumn column in masterTable.Columns)
            {
                // Date fields that parse are reduced to year-month-day, so a value carrying a time
                // part loses it; a value that does not parse is kept as its raw string.
                if (column.ColumnName.ToLower() == "start_date" || column.ColumnName.ToLower() == "end_date")
                {
                    try
                    {
                        _master.Add(column.ColumnName, DateTime.Parse(masterTable.Rows[0][column.ColumnName].ToString()).ToString("yyyy-MM-dd"));
                    }
                    catch (Exception)
                    {
                        _master.Add(column.ColumnName, masterTable.Rows[0][column.ColumnName].ToString());
                    }
                    continue;
                }
                _master.Add(column.ColumnName, masterTable.Rows[0][column.ColumnName].ToString());
            }
            DataTable detailTable = detailDTOs.ToDataTable();
            if (detailTable.Rows.Count == 0)
            {
                _result.success = false;
                _result.filePath = string.Empty;
                _result.message = "没有查询到单据明细数据";
                return _result;
            }
            #region 打印或者导出的时候生成列，根据传入的流程标识到个人中心去查询
            // Creates the export folder on first use and grants IIS_IUSRS Modify rights with
            // container inheritance.
            string localFilePath = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(localFilePath))
            {
                System.IO.DirectoryInfo _directory = System.IO.Directory.CreateDirectory(localFilePath);
                System.Security.AccessControl.DirectorySecurity _directorySecurity = new System.Security.AccessControl.DirectorySecurity();
                _directorySecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                _directory.SetAccessControl(_directorySecurity);
            }
            // GetFileName keeps only the last path segment of the sheet number. A timestamp to the
            // second is appended, giving names like <sheet>_yyyy-MM-dd_HHmmss.xls, so two exports
            // of one sheet in the same second share a name.
            string _fileName = System.IO.Path.GetFileName(sheetNo.Trim()) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            filePath = localFilePath + "\\" + _fileName + ".xls";
            // The physical path is used for writing; the relative "ExportFiles/..." path is what
            // the client receives.
            string excelFilePath = "ExportFiles/" + _fileName + ".xls";
            if (masterTable.Rows.Count > 0 && detailTable.Rows.Count > 0)
            {
                GridCommonAppService _layoutService = new GridCommonAppService();
                // The first two characters of the sheet number pick the layout area, e.g. a sheet
                // starting "PF" loads area "PF"; a sheet number shorter than two characters makes
                // Substring throw.
                string _area = sheetNo.Substring(0, 2);
                // The flag picks which print/export layout to load for the current operator; with
                // no columns the export stops with a message.
                var _grids = _layoutService.LoadGridColumns(flag, _area, this.CurrentOperId, null);
                if (_grids == null || _grids.Count <= 0)
                {
                    _result.success = false;
                    _result.filePath = string.Empty;
                    _result.message = "没有查询到单据列设置的数据";
                    return _result;
                }
                // Builds one output column per layout field. Fields formatted as qty, amount,
                // price or rate become decimal columns; the rest keep the default string type. A
                // field listed twice in the layout makes Columns.Add throw.
                System.Data.DataTable _dataTable = new System.Data.DataTable();
                foreach (var _grid in _grids)
                {
                    DataColumn _col = new DataColumn(_grid.field);
                    switch (_grids.Where(c => c.field == _col.ColumnName).Select(c => c.formatter).FirstOrDefault())
                    {
                        case "qty":
                        case "amount":
                        case "price":
                        case "rate":
                            _col.DataType = System.Type.GetType("System.Decimal");
                            break;
                        default:
                            break;
                    }
                    _dataTable.Columns.Add(_col);
                }
                for (int i = 0; i < detailTable.Rows.Count; i++)
                {
                    DataRow newRow = _dataTable.NewRow();
                    foreach (System.Data.DataColumn _column in _dataTable.Columns)
                    {
                        object convertData;
                        // Each cell is read from the detail table by the layout's field name, so
                        // every layout field must exist as a detail column or the lookup throws.
                        string formatter = _grids.Where(c => c.field == _column.ColumnName).Select(c => c.formatter).FirstOrDefault();
                        if (formatter != null && !string.IsNullOrEmpty(formatter))
                        {
                            // Formatted cells go through GetConvertToFmtInfo. Numeric formatters
                            // then reparse the converted text as double, e.g. "12.50" becomes 12.5
                            // and unparsable text becomes 0, before the value is stored in the
                            // decimal column.
                            this.GetConvertToFmtInfo(formatter, detailTable.Rows[i][_column.ColumnName], out convertData);
                            switch (formatter)
                            {
                                case "qty":
                                case "amount":
                                case "price":
                                case "rate":
                                    double resultNumber = 0;
                                    if (convertData != null)
                                    {
                                        double.TryParse(convertData.ToString(), out resultNumber);
                                        convertData = resultNumber;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            newRow[_column.ColumnName] = convertData;
                        }
                        else
                        {
                            newRow[_column.ColumnName] = detailTable.Rows[i][_column.ColumnName];
                        }
                    }
                    if (newRow != null)
                        _dataTable.Rows.Add(newRow);
                }
                //根据名称和OrderIdex修改列的标题，要设置表列
                List<EVMETOR.ESHOP5.Common.ExcelColumn> ec = new List<EVMETOR.ESHOP5.Common.ExcelColumn>();
                foreach (var item in _grids)
                {
                    // Renaming to titles happens only after all rows are filled, because filling
                    // addresses columns by field name. The ExcelColumn list keeps field, title,
                    // formatter and orderIndex for the Excel writer.
                    _dataTable.Columns[item.field].ColumnName = item.title;
                    ec.Add(new EVMETOR.ESHOP5.Common.ExcelColumn() { title = item.title, field = item.field, formatter = item.formatter, orderIndex = item.orderIndex });
                }

                var colDic = CreateExcelColumnStyleDic();
                // Writes the header dictionary, the shaped detail rows, column metadata and styles
                // into one .xls file at the physical path.
                EVMETOR.ESHOP5.Common.ExcelHelper.GenerateExcel(_master, _dataTable, ec, colDic, filePath);
                _result.success = true;
                _result.filePath = excelFilePath;
                _result.message = string.Empty;
                return _result;
            }
            else
            {
                _result.success = false;
                _result.filePath = string.Empty;
                _result.message = "没有查询到任何数据";
                return _result;
            }
            #endregion
        }
        /// <summary>
        /// 查询单据号列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            // Pages sheet numbers of type "PF". "rows" and "page" must both be present, and any
            // exception is returned as the response message instead of being thrown.
            var _result = new GridResponseDTO<object>();
            try
            {
                if (data == null)
                {
                    _result.success = false;
                    _result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return _result;
                }
                if (data["rows"] == null)
                {
                    _result.success = false;
                    _result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return _result;
                }
                if (data["page"] == null)
                {
                    _result.success = false;
                    _result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return _result;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Hyphens are stripped from the search text, so "PF-0001" searches for "PF0001" as
                // a substring of sheet_no.
                query = query.Replace("-", "");
                var _allStatus = data["allStatus"] != null ? data["allStatus"].ToObject<bool>() : false;
                List<Expression<Func<t_pf_sheet_master, bool>>> _where = new List<Expression<Func<t_pf_sheet_master, bool>>>();
                // The branch-grant filter is always the first condition, so area logins get no
                // rows.
                _where.Add(this.CreateGrantBranchForVoucher());
                if (!string.IsNullOrEmpty(query))
                {
                    _where.Add((t) => t.sheet_no.Contains(query));
                }
                List<object> details = PFAS.QuerySheetNoList("PF", this.CurrentBranchTradeType, _where, page, rows, out int total);
                if (details != null && details.Count > 0)
                {
                    _result.rows.AddRange(details);
                }
                _result.total = total;
                return _result;
            }
            catch (Exception ex)
            {
                _result.success = false;
                _result.message = ex.Message;
                return _result;
            }
        }
        /// <summary>
        /// Adds getItemsFirstBySupply after the base settings; it is true only when the system
        /// value "get_items_first_bySupply" equals "1". JObject.Add throws if the base has already
        /// added that name.
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            SysSettingService _systemService = new SysSettingService();
            bool _getItemBySupply = _systemService.GetSystemValByVarId("get_items_first_bySupply", "1") == "1";
            setting.Add(new JProperty("getItemsFirstBySupply", _getItemBySupply));
        }
        #endregion

        /// <summary>
        /// Area logins see no sheets and branch "0000" sees every sheet. Any other branch sees
        /// sheets whose branch_list contains its number as a substring.
        /// </summary>
        public override Expression<Func<t_pf_sheet_master, bool>> CreateGrantBranchForVoucher()
        {
            if (this.IsAreaLogin)
            {
                return t => false;
            }
            if (CurrentBranchNo == "0000")
            {
                return t => true;
            }
            return t => t.branch_list.Contains(CurrentBranchNo);
        }
    }
}
