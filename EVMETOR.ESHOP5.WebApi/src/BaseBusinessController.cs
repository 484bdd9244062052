/*
 * Exposes the HTTP endpoints shared by every business sheet (a document with a master row and
 * detail rows): export to Excel or PDF, file import, barcode scanning, item and branch lookups,
 * stopping sheets, and list filtering. Most actions read a JObject body, check that the keys they
 * need are present, call the business application service reached through BusAS, and wrap the
 * outcome in a response DTO whose success and message fields report failures. Many actions also
 * turn exceptions into that message. Export paths build a DataTable and align it with the
 * operator's grid column settings from GridCommonAppService before an Excel file is written and a
 * relative download path is returned. The where-expression overrides add approval and
 * branch-permission predicates that depend on the logged-in operator, branch and area.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.AccessControl;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Hosting;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// Generic base for business-sheet controllers. TItemDTO and TBarcodeDTO exist only so that
    /// BusAS can be typed to the business service, while the remaining type arguments flow on to
    /// BaseSheetController unchanged.
    /// </summary>
    public abstract class BaseBusinessController<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        : BaseSheetController<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TBarcodeDTO : BaseBarcodeQtyDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {
        /// <summary>
        /// Forms only the relative download path returned by ExportDetail. The physical folder
        /// comes from BusAS.GenerateExportDir, so the returned link resolves only if that folder is
        /// served under this same name.
        /// </summary>
        protected static readonly string _exportDirName = "ExportFiles";

        /// <summary>
        /// Recasts the inherited BaseAS to the business service type on every access, so
        /// business-only calls work without a second stored reference. The constructor hands busAS
        /// to the base, and that is what makes the cast succeed.
        /// </summary>
        protected BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> BusAS
        {
            get
            {
                return (BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>)BaseAS;
            }
        }
        ISysSettingService _sysSetSRV;
        /// <summary>
        /// Passes the business service to BaseSheetController and creates a settings service for
        /// this controller instance.
        /// </summary>
        public BaseBusinessController(BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> busAS)
            : base(busAS)
        {
            this._sysSetSRV = new SysSettingService();
        }
        #region/export sheet


        [System.Web.Http.HttpPost]
        public virtual ExportResponseDTO ExportItemNo([FromBody]JObject data)
        {
            // The sheet number is taken as the JSON token's text and passed on unchanged, without
            // trimming.
            var sheetNo = data["sheetNo"].ToString();
            string filePath = string.Empty;
            string message = string.Empty;
            ExportResponseDTO retDTO = new ExportResponseDTO();
            // The service fills filePath and message through ref parameters. Its boolean result
            // alone decides which response is built.
            var res = BusAS.DealExportItemNoData(sheetNo, ref filePath, ref message);
            // On failure the service message goes back with an empty path, so the client never
            // receives a partial file location.
            if (!res)
            {
                retDTO.success = false;
                retDTO.filePath = string.Empty;
                retDTO.message = message;
                return retDTO;
            }
            // On success filePath is whatever the service produced, and the message is cleared.
            retDTO.success = true;
            retDTO.filePath = filePath;
            retDTO.message = string.Empty;
            return retDTO;
        }

        [System.Web.Http.HttpPost]
        public virtual ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // ExportDetail requires both sheetNo and gridPattern in the body. gridPattern is read
            // further down to name the title variant.
            var sheetNo = data["sheetNo"].ToString();

            var exportDir = string.Empty;
            var message = string.Empty;
            ExportResponseDTO retDTO = new ExportResponseDTO();
            DataTable dt = new DataTable();
            // The service fills the DataTable passed in place; dt is created empty here so it can
            // serve as that output.
            var res = BusAS.Convert2ItemDetailExportDataTable(sheetNo, dt, ref message);
            if (!res)
            {
                retDTO.success = false;
                retDTO.filePath = string.Empty;
                retDTO.message = message;
                return retDTO;
            }
            // Filtering runs before the empty check. It only renames or drops columns and never
            // removes rows, so the row count tested next is the one produced by the service.
            FilterExportCols(data, sheetNo, dt);
            // Reports "no data found" rather than writing an Excel file that holds only headers.
            if (dt.Rows.Count == 0)
            {
                retDTO.success = false;
                retDTO.filePath = string.Empty;
                retDTO.message = "没有查询到任何数据";
                return retDTO;
            }

            var fileName = BusAS.GenerateItemDetailsExportFileName(sheetNo);

            var dir = BusAS.GenerateExportDir();
            // The physical path uses a Windows backslash separator, while the download path below
            // uses a forward slash for the URL.
            var filePath = dir + "\\" + fileName;
            var relativePath = data["gridPattern"].ToString().Trim();
            // Hook for derived controllers to retitle columns for the given grid pattern. It runs
            // after FilterExportCols has already replaced field names with grid titles.
            GetEportTableTitle(dt, data["gridPattern"].ToString());
            var fileDownPath = _exportDirName + "/" + fileName;
            // The workbook is written to the physical path, and the client only receives the
            // relative fileDownPath.
            ExcelHelper.GenerateExcel(dt, filePath);

            retDTO.success = true;
            retDTO.filePath = fileDownPath;
            retDTO.message = string.Empty;
            return retDTO;
        }

        /// <summary>
        /// Default keeps the titles set by FilterExportCols. Overrides receive the gridPattern text
        /// as standard.
        /// </summary>
        protected virtual void GetEportTableTitle(DataTable dt, string standard)
        {
            //保持默认的title
        }
        /// <summary>
        /// Filter Export Columns: columns/ columnsHorizontal/itemDetailExcel
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dt"></param>
        protected virtual void FilterExportCols([FromBody]JObject data, string sheetNo, DataTable dt)
        {
            // Nothing changes unless gridFlag is supplied, and then every column not found in the
            // operator's grid settings is dropped.
            if (data["gridFlag"] != null)
            {
                var gridFlag = data["gridFlag"].ToObject<string>();
                string gridFlagEnd = string.Empty;
                // The two-character prefix is the grid-family key for LoadGridColumns. It comes
                // from sheetNo when that is non-empty, otherwise from gridFlag when it has at
                // least two characters, otherwise it stays empty. For example, sheetNo "AB123"
                // gives "AB". ExportQuery passes gridFlag in the sheetNo slot, so there the prefix
                // comes from the grid flag.
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    gridFlagEnd = sheetNo.Substring(0, 2);
                }
                else if (gridFlag.Length >= 2)
                {
                    gridFlagEnd = gridFlag.Substring(0, 2);
                }
                var appSrv = new GridCommonAppService();
                var pattern = data["gridPattern"] == null ? string.Empty : data["gridPattern"].ToObject<string>();
                // Loads the column layout saved for this grid, prefix, operator and pattern. Each
                // entry's field is matched against DataTable column names, and its title becomes
                // the exported header.
                var coldList = appSrv.LoadGridColumns(gridFlag, gridFlagEnd, CurrentOperId, pattern);


                var removedCols = new List<string>();
                // DataColumnCollection.Contains and its indexer match names without regard to
                // case. The exact comparison limits the rename to a column spelled exactly
                // new_price, which then matches a grid field called price.
                if (gridFlag == "PCGrid" && dt.Columns.Contains("new_price") && dt.Columns["new_price"].ColumnName == "new_price")
                {
                    dt.Columns["new_price"].ColumnName = "price";
                }
                // Unmatched columns are only collected during the loop and removed afterwards, so
                // indices stay valid while iterating. Matching is case-insensitive through
                // ToLower. A matched column is renamed to its grid title, and a title equal to an
                // existing column name makes DataTable throw.
                for (var i = 0; i < dt.Columns.Count; i++)
                {
                    if (coldList.Count(t => t.field.ToLower() == dt.Columns[i].ColumnName.ToLower()) == 0)
                        removedCols.Add(dt.Columns[i].ColumnName);
                    else
                    {
                        var colName = dt.Columns[i].ColumnName.ToLower();
                        // If several grid entries share a field, the first one's title is used.
                        var gridCol = coldList.Where(t => t.field.ToLower() == colName).FirstOrDefault();
                        if (gridCol != null)
                            dt.Columns[i].ColumnName = gridCol.title;
                    }
                }
                // For the APGrid horizontal layout, the column now titled 尺码 (size) gets back the
                // field name size_group, but only when no size_group column already exists, so the
                // rename cannot collide.
                if (gridFlag == "APGrid" && pattern == GridPattern.Horizontal.ToString() && dt.Columns.Contains("尺码") && !dt.Columns.Contains(@"size_group"))
                {
                    dt.Columns["尺码"].ColumnName = "size_group";
                }
                // Removes every collected column, except that in a Horizontal pattern (compared
                // case-insensitively) the column named ExcelHelper.name_of_size_group_column is
                // kept. For example, pattern "horizontal" with itm equal to that name makes both
                // tests false, so it survives. The name test itself is ordinal and case-sensitive.
                foreach (var itm in removedCols)
                {
                    if (!string.Equals(pattern, "Horizontal", StringComparison.CurrentCultureIgnoreCase)
                        || !string.Equals(itm, ExcelHelper.name_of_size_group_column))
                    {
                        dt.Columns.Remove(itm);
                    }
                }
            }
        }

        /// <summary>
        /// Empty virtual hook with the same signature as FilterExportCols, available for derived
        /// controllers to override.
        /// </summary>
        protected virtual void BeforeFilterExportCols([FromBody]JObject data, string sheetNo, DataTable dt)
        {
        }
        #endregion

        #region/export query data
        /// <summary>
        /// Exports one sheet as a report: the first master row becomes header fields, and the
        /// detail rows plus service footer rows become a grid laid out by the operator's column
        /// settings for flag.
        /// </summary>
        public virtual ExportResponseDTO ExportSheet([FromBody]JObject data)
        {
            // Both keys must exist in the body before the emptiness checks below can run. Only
            // empty or null values reach those checks.
            var sheetNo = data["sheetNo"].ToString();
            var flag = data["flag"].ToObject<string>();
            var filePath = string.Empty;

            ExportResponseDTO retDTO = new ExportResponseDTO();
            if (string.IsNullOrEmpty(sheetNo))
            {
                retDTO.success = false;
                retDTO.filePath = string.Empty;
                retDTO.message = string.Format(Message.ArgNull, "sheetNo");
                return retDTO;
            }
            if (string.IsNullOrEmpty(flag))
            {
                retDTO.success = false;
                retDTO.filePath = string.Empty;
                retDTO.message = string.Format(Message.ArgNull, "flag");
                return retDTO;
            }

            var masters = BusAS.GetMasterDTOBySheetNo(sheetNo.Trim());
            var details = BusAS.GetDetailDTOBySheetNo(sheetNo.Trim());
            // Footer rows from the service, such as totals, are appended after the details so they
            // are written as the last grid rows.
            if (details != null && details.Count > 0)
            {
                var footer = BusAS.GetFooterDTO(details);
                details = details.Concat(footer).ToList();
            }
            // Only the master rows drive the header, and an empty result stops the export before
            // any file work.
            DataTable dt = masters.ToDataTable();
            if (dt.Rows.Count == 0)
            {
                retDTO.success = false;
                retDTO.filePath = string.Empty;
                retDTO.message = "没有查询到单据头数据";
                return retDTO;
            }
            // Maps each master column name to the first master row's value as text, and a DBNull
            // value becomes an empty string. Later master rows, if any, are not used.
            Dictionary<string, string> reportDic = new Dictionary<string, string>();
            foreach (DataColumn col in dt.Columns)
            {
                reportDic.Add(col.ColumnName, dt.Rows[0][col.ColumnName].ToString());
            }
            //fill the detail data
            DataTable dtTemp = details.ToDataTable();
            // Details are checked after the footer is appended. With no real details the footer is
            // never added, so this test sees the true detail count.
            if (dtTemp.Rows.Count == 0)
            {
                retDTO.success = false;
                retDTO.filePath = string.Empty;
                retDTO.message = "没有查询到单据明细数据";
                return retDTO;
            }

            // Resolves ExportFiles under the web application root and creates it on first use. The
            // new directory gets a rule granting IIS_IUSRS modify rights with ContainerInherit and
            // InheritOnly, which under Windows ACL rules applies to subfolders rather than to the
            // directory object itself.
            var strRootPath = HttpContext.Current.Server.MapPath("~/ExportFiles");//e.g.d:/inetpub/wwwroot/ISHOP4WEB
            DirectoryInfo di;
            DirectorySecurity dirSecurity;
            if (!Directory.Exists(strRootPath))
            {
                di = Directory.CreateDirectory(strRootPath);

                dirSecurity = new DirectorySecurity();
                dirSecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                di.SetAccessControl(dirSecurity);
            }
            // Path.GetFileName strips any directory parts from the sheet number before the
            // timestamp is appended. For example, "AB0001" becomes "AB0001_" followed by the date
            // and time in yyyy-MM-dd_HHmmss form, so repeated exports of one sheet do not
            // overwrite each other.
            string exportFileName = Path.GetFileName(sheetNo.Trim()) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            filePath = strRootPath + "\\" + exportFileName + ".xls";
            string fileDownPath = "ExportFiles/" + exportFileName + ".xls";
            // Both lists are known to be non-empty at this point, because their DataTables were
            // checked above.
            if (masters.Count > 0 && details.Count > 0)
            {
                //Column dictionary

                var gridService = new GridCommonAppService();
                // The first two characters of the sheet number select the grid family, as in
                // FilterExportCols. No pattern is passed, so the default layout is used.
                var gridFlag = sheetNo.Substring(0, 2);
                List<GridColumnDTO> colList = new List<GridColumnDTO>();
                colList = gridService.LoadGridColumns(flag, gridFlag, CurrentOperId, null);
                if (colList != null && colList.Count > 0)
                {
                    // Builds a fresh table with one column per visible grid field, in grid order.
                    // Columns whose formatter is qty, amount, price or rate are typed decimal so
                    // Excel receives numbers, and every other column defaults to string.
                    var newDT = new DataTable();

                    foreach (GridColumnDTO col in colList)
                    {
                        if (col.hidden != null && col.hidden.Value)
                        {
                            continue;
                        }
                        var newCol = new DataColumn(col.field);
                        // Looks up the formatter of the first grid entry with this field;
                        // duplicated fields share the first entry's formatter.
                        var fmt = colList.Where(c => c.field == newCol.ColumnName).Select(c => c.formatter).FirstOrDefault();
                        switch (fmt)
                        {
                            case "qty":
                            case "amount":
                            case "price":
                            case "rate":
                                newCol.DataType = Type.GetType("System.Decimal");
                                break;
                            default:
                                break;
                        }

                        newDT.Columns.Add(newCol);
                    }
                    // Copies each detail row field by field, so every visible grid field must
                    // exist as a column of the detail table, or the indexer throws.
                    for (int i = 0; i < dtTemp.Rows.Count; i++)
                    {
                        DataRow dr = newDT.NewRow();
                        foreach (DataColumn col in newDT.Columns)
                        {
                            var fmt = colList.Where(c => c.field == col.ColumnName).Select(c => c.formatter).FirstOrDefault();
                            if (fmt != null && !string.IsNullOrEmpty(fmt))
                            {
                                object colVal;
                                // Formats the raw value with the operator's display format first.
                                // For numeric formatters the text is parsed back to double, so the
                                // stored number is rounded to display precision. For example,
                                // 3.14159 under format "0.00" becomes "3.14" and then 3.14. A
                                // DBNull value becomes "", which fails to parse and leaves 0.
                                GetConvertToFmtInfo(fmt, dtTemp.Rows[i][col.ColumnName], out colVal);
                                switch (fmt)
                                {
                                    case "qty":
                                    case "amount":
                                    case "price":
                                    case "rate":
                                        double tempVal = 0;
                                        if (colVal != null)
                                        {
                                            double.TryParse(colVal.ToString(), out tempVal);
                                            colVal = tempVal;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                // Date formatters store the formatted string, because those
                                // columns stay string-typed.
                                dr[col.ColumnName] = colVal;
                            }
                            else
                            {
                                // Columns without a formatter are copied as-is, including DBNull.
                                dr[col.ColumnName] = dtTemp.Rows[i][col.ColumnName];
                            }
                        }
                        if (dr != null)
                            newDT.Rows.Add(dr);
                    }

                    // Renaming to titles happens only now, because the copy loop above looks
                    // columns up by field name. The ExcelColumn list keeps field, formatter and
                    // order index so the writer can style each titled column.
                    var excelColList = new List<ExcelColumn>();
                    foreach (var itm in colList)
                    {
                        if (itm.hidden != null)
                        {
                            if (itm.hidden.Value)
                                continue;
                        }
                        newDT.Columns[itm.field].ColumnName = itm.title;
                        ExcelColumn excelCol = new ExcelColumn();
                        excelCol.title = itm.title;
                        excelCol.field = itm.field;
                        excelCol.formatter = itm.formatter;
                        excelCol.orderIndex = itm.orderIndex;
                        excelColList.Add(excelCol);
                    }

                    // The style dictionary maps formatter names to number and date formats, and
                    // the writer combines it with each column's formatter.
                    var styleDic = CreateExcelColumnStyleDic();
                    ExcelHelper.GenerateExcel(reportDic, newDT, excelColList, styleDic, filePath);
                    retDTO.success = true;
                    retDTO.filePath = fileDownPath;
                    retDTO.message = string.Empty;
                    return retDTO;
                }

                // Reached when no column layout exists for this grid, so nothing could be laid
                // out.
                retDTO.success = false;
                retDTO.filePath = string.Empty;
                retDTO.message = "没有查询到单据列设置的数据";
                return retDTO;
            }

            // Only reachable if the masters or details are empty. The earlier checks already
            // return in those cases.
            retDTO.success = false;
            retDTO.filePath = string.Empty;
            retDTO.message = "没有查询到任何数据";
            return retDTO;
        }
        //导出Q开头的数据
        [System.Web.Http.HttpPost]
        public virtual ExportResponseDTO ExportQuery([FromBody]JObject data)
        {
            // Exports the result of a list query rather than a single sheet. Any exception is
            // reported in the message instead of propagating.
            ExportResponseDTO retDTO = new ExportResponseDTO();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["gridFlag"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "gridFlag");
                    return retDTO;
                }
                string filePath = string.Empty;
                var tableName = string.Empty;
                var gridFlag = data["gridFlag"].ToObject<string>();

                // Uses the overridden CreateWhereExpression below, so the exported rows obey the
                // same approval and branch-permission filters as the on-screen list.
                var whereExpression = CreateWhereExpression(data);
                bool exportLargeExcel;
                // The ordering builder also reports through exportLargeExcel whether the
                // large-export path should be used, and that flag is forwarded to GetOrders.
                var orderbyExpression = CreateOrderByExpression(data, out exportLargeExcel);
                int totalCount;
                // 0 and null are passed for the arguments between the filter and the ordering.
                var dtos = this._sheetAS.GetOrders(whereExpression, 0, null, orderbyExpression, exportLargeExcel, out totalCount);
                if (dtos.Count() == 0)
                {
                    retDTO.success = false;
                    retDTO.filePath = string.Empty;
                    retDTO.message = "没有数据导出！";
                    return retDTO;
                }
                DataTable dt = dtos.ToDataTable();
                // Reorders columns to grid order and replaces raw values with display text. It
                // must run before FilterExportCols, because it looks columns up by field name and
                // FilterExportCols renames them to titles.
                FormatExportQueryData(gridFlag, dt);

                // gridFlag goes in the sheetNo slot, so the grid-family prefix comes from the grid
                // flag's first two characters.
                FilterExportCols(data, gridFlag, dt);
                var reportDic = new Dictionary<string, JToken>();
                // The only header entry is the grid's display name, which the service resolves
                // from gridFlag.
                reportDic.Add("queryGridName", BusAS.GetQueryGridName(gridFlag));
                Dictionary<string, ExcelColumnFormatter> colDic = new Dictionary<string, ExcelColumnFormatter>();
                // The service writes the file and returns the path handed to the client.
                filePath = BusAS.CreateExcel(dt, reportDic);
                retDTO.success = true;
                retDTO.filePath = filePath;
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
        /// Chooses the base name of the PDF written by ExportPosPdf. The default uses the sheet
        /// number unchanged, and invalid file-name characters are replaced afterwards by the
        /// caller.
        /// </summary>
        public virtual string ResetFileName(string sheetNo)
        {
            return sheetNo;
        }
        [System.Web.Http.HttpPost]
        public string GetBluetoothPrintContent(string sheetNo)
        {
            return BusAS.BluetoothPrint(sheetNo);
        }
        #endregion
        #region 导出POS单
        [System.Web.Http.HttpGet]
        public IHttpActionResult ExportPosPdf(string gridFlag, string sheetNo)
        {
            string filePath, tempUrlPath;
            string url = "";
            try
            {
                // The preview URL points back at this same application over http, using the
                // request's host and application path. gridFlag and sheetNo are escaped, and a
                // null becomes an empty string, so the query string stays well formed.
                url = "http://" + HttpContext.Current.Request.Url.Authority + HttpContext.Current.Request.ApplicationPath
                    + "/Print/PosPreview.html?gridFlag=" + Uri.EscapeDataString(gridFlag ?? string.Empty) + "&sheetNo=" + Uri.EscapeDataString(sheetNo ?? string.Empty) + "&caller=ydgj_caller&operId=" + CurrentOperId;

                // Path of the HTML-to-PDF converter executable shipped under the application's
                // Tools folder.
                tempUrlPath = HttpContext.Current.Request.PhysicalApplicationPath + "Tools\\wkhtmltopdf\\wkhtmltopdf.exe";
                var exportSheetNo = sheetNo;
                exportSheetNo = ResetFileName(sheetNo);
                // Splits on every character Windows forbids in file names and rejoins with "_";
                // for example "A/B" becomes "A_B". A null name becomes an empty string.
                exportSheetNo = string.Join("_", (exportSheetNo ?? string.Empty).Split(Path.GetInvalidFileNameChars()));
                filePath = HttpContext.Current.Request.PhysicalApplicationPath + @"ExportFiles\" + exportSheetNo + ".pdf";
                // Arguments are the page URL and the quoted output path. WaitForExit blocks this
                // request until the converter exits, so the file exists before it is opened below.
                var p = System.Diagnostics.Process.Start(tempUrlPath, url + " \"" + filePath + "\"");   //exe 转 pdf文件
                p.WaitForExit();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The FileStream is handed to StreamContent, which disposes it with the response.
            var stream = new FileStream(filePath, FileMode.Open);
            var length = stream.Length;
            var userAgent = string.Empty;
            if (HttpContext.Current.Request.UserAgent != null)
            {
                // Upper-casing lets the Firefox check below match regardless of case.
                userAgent = HttpContext.Current.Request.UserAgent.ToUpper(); //获取用户使用的浏览器
            }
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(stream);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // Firefox receives the raw file name, while other browsers receive it URL-encoded. The
            // source comment gives the reason: without encoding, names in Chinese did not download
            // under IE.
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = userAgent.Contains(@"FIREFOX") ? Path.GetFileName(filePath) : HttpUtility.UrlEncode(Path.GetFileName(filePath))
            };
            // File文件名若为中文,IE下浏览器无法下载问题修复,

            return ResponseMessage(result);
        }

        [System.Web.Http.HttpPost]
        public PosPrintDTO GetPosPrintContent(string sheetNo, string caller, string operId = "")
        {
            // Builds POS print data from the eShop4POS.ini settings file. Compared with the
            // PosPrint action, caller fills the slot where that action passes CurrentOperId, and
            // the branch, menu and trade-type slots are empty. The service message is discarded.
            string posPath = HttpContext.Current.Server.MapPath("~/eShop4POS.ini");
            string message = "";
            var posInfo = BusAS.PosPrint(posPath, "", "", sheetNo, caller, "", ref message, operId);
            return posInfo;
        }
        #endregion
        /// <summary>
        /// Prepares a query-export table in place: columns are moved into grid order, and every
        /// column that has a grid formatter has its values replaced by display text.
        /// </summary>
        protected void FormatExportQueryData(string gridFlag, DataTable dt)
        {
            var gridService = new GridCommonAppService();
            // An empty gridFlag gives an empty prefix rather than a Substring exception.
            var gridFlagEnd = string.IsNullOrEmpty(gridFlag) ? "" : gridFlag.Substring(0, 2);
            List<GridColumnDTO> colList = gridService.LoadGridColumns(gridFlag, gridFlagEnd, CurrentOperId, null);
            Dictionary<string, string> fmtDic = new Dictionary<string, string>();
            for (var i = 0; i < colList.Count; i++)
            {
                var col = colList[i];
                // Each configured column present in the table is moved to its grid index. For
                // example, grid [b, a] on table [a, b, c] moves b to 0, giving [b, a, c], then a
                // to 1, leaving [b, a, c]. Columns absent from the grid keep their relative order
                // after these moves.
                if (dt.Columns[col.field] != null)
                {
                    dt.Columns[col.field].SetOrdinal(i);
                }
                // Dictionary.Add throws on a repeated field, so the grid settings may list each
                // formatted field only once.
                if (!string.IsNullOrEmpty(col.formatter))
                    fmtDic.Add(col.field, col.formatter);
            }

            var cols = dt.Columns;
            // Column names are trimmed before lookup, and every row of a formatted column is
            // overwritten with the converted value.
            for (var i = 0; i < cols.Count; i++)
            {
                if (fmtDic.ContainsKey(cols[i].ColumnName.Trim()))
                {
                    var fmt = fmtDic[cols[i].ColumnName.Trim()];
                    for (var j = 0; j < dt.Rows.Count; j++)
                    {
                        dt.Rows[j][cols[i].ColumnName.Trim()] = GetFormatColInfoForQueryGrid(fmt, dt.Rows[j][cols[i].ColumnName.Trim()]);
                    }
                }
            }
        }

        /// <summary>
        /// 获取格式化后的数据
        /// 要根据登陆人的设置
        /// date格式ok，amount.qty,price有可能自定义不够添加
        /// </summary>
        /// <param name="fmt">field的format</param>
        /// <param name="colVal">格式化前的值</param>
        /// <returns></returns>
        protected virtual object GetFormatColInfoForQueryGrid(string fmt, object colVal)
        {
            string returnColVal = "";
            var returnVal = colVal;
            switch (fmt)
            {
                case "qty":
                    returnColVal = _sheetAS.QtyFormat;
                    returnVal = (colVal != DBNull.Value ? Convert.ToDouble(colVal).ToString(returnColVal) : "");
                    break;
                case "amount":
                    returnColVal = _sheetAS.AmountFormat;
                    returnVal = (colVal != DBNull.Value ? Convert.ToDouble(colVal).ToString(returnColVal) : "");
                    break;
                case "price":
                    returnColVal = _sheetAS.PriceFormat;
                    returnVal = (colVal != DBNull.Value ? Convert.ToDouble(colVal).ToString(returnColVal) : "");
                    break;
                case "date":
                    returnColVal = _sheetAS.DateFormat;
                    returnVal = (colVal != DBNull.Value ? Convert.ToDateTime(colVal).ToString(returnColVal) : "");
                    break;
                case "rate":
                    returnColVal = _sheetAS.RateFormat;
                    returnVal = (colVal != DBNull.Value ? Convert.ToDouble(colVal).ToString(returnColVal) : "");
                    break;
                case "approved":
                    // Uses "false" as the TryStr fallback. The text "false" in any case gives 未审核
                    // (not approved), and any other text gives 已审核 (approved).
                    returnVal = SIConverter.TryStr(colVal, "false").ToLower() == "false" ? "未审核" : "已审核";
                    break;
                case "orderStatus":
                    // Codes 0 to 3 map to pending, partly processed, processed and terminated. Any
                    // other code keeps its raw value, because returnVal started as colVal.
                    switch (SIConverter.TryStr(colVal, "0"))
                    {
                        case "0":
                            returnVal = "待处理";
                            break;
                        case "1":
                            returnVal = "部分处理";
                            break;
                        case "2":
                            returnVal = "已处理";
                            break;
                        case "3":
                            returnVal = "终止";
                            break;
                        default:
                            break;
                    }
                    break;
                case "auditStatus":
                    // Codes 0 to 4 map to no approval needed, approved, rejected, awaiting
                    // approval and in approval. Unknown codes keep the raw value.
                    switch (SIConverter.TryStr(colVal, string.Empty))
                    {
                        case "0":
                            returnVal = "无需审批";
                            break;
                        case "1":
                            returnVal = "已审批";
                            break;
                        case "2":
                            returnVal = "不通过";
                            break;
                        case "3":
                            returnVal = "待审批";
                            break;
                        case "4":
                            returnVal = "审批中";
                            break;
                        default:
                            break;
                    }
                    break;
                case "diOrderStatus":
                    // Codes 0 to 5 map to pending, partly shipped, fully shipped, partly received,
                    // fully received and terminated. Unlike the two cases above, an unknown code
                    // becomes an empty string.
                    switch (SIConverter.TryStr(colVal, "0"))
                    {
                        case "0":
                            returnVal = "待处理";
                            break;
                        case "1":
                            returnVal = "部分发货";
                            break;
                        case "2":
                            returnVal = "全部发货";
                            break;
                        case "3":
                            returnVal = "部分收货";
                            break;
                        case "4":
                            returnVal = "全部收货";
                            break;
                        case "5":
                            returnVal = "终止";
                            break;
                        default:
                            returnVal = "";
                            break;
                    }
                    break;
                case "doCheckFlag":
                    // 0 is not rechecked and 1 is rechecked. Both 2 and any unknown code give 无需复核
                    // (no recheck needed).
                    switch (SIConverter.TryStr(colVal, "0"))
                    {
                        case "0":
                            returnVal = "未复核";
                            break;
                        case "1":
                            returnVal = "已复核";
                            break;
                        case "2":
                            returnVal = "无需复核";
                            break;
                        default:
                            returnVal = "无需复核";
                            break;
                    }
                    break;
                case "dbno":
                    // "+" maps to 入库 (stock in) and every other value to 出库 (stock out). "+" is
                    // also the TryStr fallback.
                    var dBNo = SIConverter.TryStr(colVal, "+");
                    switch (dBNo)
                    {
                        case "+":
                            returnVal = "入库";
                            break;
                        default:
                            returnVal = "出库";
                            break;
                    }
                    break;
                default:
                    returnVal = colVal;
                    break;
            }
            return returnVal;
        }

        /// <summary>
        /// Display formatter used by ExportSheet. It covers only number and date formats, with
        /// outOfDate treated as a date, and applies no status labels. A DBNull value yields "", and
        /// an unknown formatter returns the raw value through the out parameter.
        /// </summary>
        public void GetConvertToFmtInfo(string fmt, object colVal, out object returnColVal)
        {
            string format = "";
            returnColVal = "";
            switch (fmt)
            {
                case "qty":
                    format = _sheetAS.QtyFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(format);
                    break;
                case "amount":
                    format = _sheetAS.AmountFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(format);
                    break;
                case "price":
                    format = _sheetAS.PriceFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(format);
                    break;
                case "date":
                case "outOfDate":
                    format = _sheetAS.DateFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDateTime(colVal).ToString(format);
                    break;
                case "rate":
                    format = _sheetAS.RateFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(format);
                    break;
                default:
                    returnColVal = colVal;
                    break;
            }
        }

        /// <summary>
        /// Maps formatter names to Excel number or date formats. datetime, percent and
        /// dateNotBySetting use fixed patterns, and the rest follow the operator's _sheetAS
        /// settings, so keys must match the formatter names in the grid column settings.
        /// </summary>
        public Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            return new Dictionary<string, string>
            {
                { "date", _sheetAS.DateFormat },
                { "datetime", "yyyy-MM-dd HH:mm:ss" },
                { "outOfDate", _sheetAS.DateFormat },
                { "qty", _sheetAS.QtyFormat },
                { "amount", _sheetAS.AmountFormat },
                { "price", _sheetAS.PriceFormat },
                { "rate", _sheetAS.RateFormat },
                { "percent", "0.00%" },
                { "dateNotBySetting", "yyyy-MM-dd" }
            };
        }
        #region/data action
        /// <summary>
        /// Looks up items for a branch. The service's count decides the response: with 1 the item
        /// is returned, with 0 the service message is returned, and with more than one only the
        /// count is returned. success is not changed for any count.
        /// </summary>
        [System.Web.Http.HttpPost]
        public virtual GetItemsResponseDTO<TItemDTO> GetItems([FromBody]JObject data)
        {
            GetItemsResponseDTO<TItemDTO> retDTO = new GetItemsResponseDTO<TItemDTO>();
            TItemDTO item = default(TItemDTO);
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
                var message = "";
                var branchNo = data["branchNo"].ToObject<string>();
                // branchNoParam, when given, names another key of the body whose value replaces
                // branchNo. For example, branchNoParam "otherBranch" makes the branch come from
                // data["otherBranch"], and that key must then exist.
                var branchNoParam = data["branchNoParam"] == null ? "" : data["branchNoParam"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNoParam))
                {
                    branchNo = data[branchNoParam].ToObject<string>();
                }
                // The whole body is turned into the parameter dictionary, so the service can also
                // read keys not validated here.
                var queryParams = CreateQueryParamDic(data);
                int itemCount = BusAS.GetItems(branchNo, queryParams, CurrentOperId, CurrentBranchNo, out item, ref message);
                if (itemCount == 1)
                {
                    retDTO.item = item;
                }
                if (itemCount == 0)
                {
                    retDTO.message = message;
                }
                retDTO.itemCount = itemCount;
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
        /// Barcode lookup with the same count rules as GetItems. itemNo and query are required but
        /// are not read here; they reach the service only through the parameter dictionary. No
        /// branchNoParam redirection is applied.
        /// </summary>
        [System.Web.Http.HttpPost]
        public virtual GetItemsResponseDTO<ItemBarcodeDTO> GetBarcodes([FromBody]JObject data)
        {
            GetItemsResponseDTO<ItemBarcodeDTO> retDTO = new GetItemsResponseDTO<ItemBarcodeDTO>();
            ItemBarcodeDTO item = default(ItemBarcodeDTO);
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
                if (data["itemNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "itemNo");
                    return retDTO;
                }
                if (data["query"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "query");
                    return retDTO;
                }
                var message = "";
                var branchNo = data["branchNo"].ToObject<string>();
                var queryParams = CreateQueryParamDic(data);
                int itemCount = BusAS.GetBarcodes(branchNo, queryParams, CurrentOperId, CurrentBranchNo, ref item, ref message);
                if (itemCount == 1)
                {
                    retDTO.item = item;
                }
                if (itemCount == 0)
                {
                    retDTO.message = message;
                }
                retDTO.itemCount = itemCount;
                return retDTO;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }

        [System.Web.Http.HttpPost]
        public virtual GridResponseDTO<TItemDTO> LoadSelectItems([FromBody]JObject data)
        {
            GridResponseDTO<TItemDTO> retDTO = new GridResponseDTO<TItemDTO>();
            try
            {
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
                if (data["id"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "id");
                    return retDTO;
                }
                if (data["type"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "type");
                    return retDTO;
                }
                if (data["branchNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "branchNo");
                    return retDTO;
                }
                // Paging values are read first. loadAll then replaces both with null so the
                // service returns every row.
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                rows = loadAll ? null as int? : rows;
                page = loadAll ? null as int? : page;
                var id = data["id"].ToObject<string>();
                var type = data["type"].ToObject<string>();
                var branchNo = data["branchNo"].ToObject<string>();
                var branchNoParam = data["branchNoParam"] == null ? "" : data["branchNoParam"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNoParam))
                {
                    branchNo = data[branchNoParam].ToObject<string>();
                }
                var queryParams = CreateQueryParamDic(data);
                int totalCount = 0;
                // The grid pattern is fixed to "Standard" for this lookup.
                var list = BusAS.LoadSelectItems(type, id, branchNo, queryParams, CurrentOperId, CurrentBranchNo, page, rows, out totalCount, "Standard");

                // With loadAll the service count is replaced by the number of rows actually
                // returned, as the source comment notes, so the client learns how many items were
                // loaded.
                if (loadAll)//loadsheet must know how many items loaded
                {
                    totalCount = list.Count();
                }
                // An empty result leaves rows empty and total untouched.
                if (list != null && list.Count > 0)
                {
                    retDTO.rows.AddRange(list);
                    retDTO.total = totalCount;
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

        [System.Web.Http.HttpPost]
        public virtual ImportResponseDTO<TDetailDTO> ImportData([FromBody]JObject data)
        {
            ImportResponseDTO<TDetailDTO> retDTO = new ImportResponseDTO<TDetailDTO>();
            if (data == null)
            {
                retDTO.success = false;
                retDTO.message = string.Format(Message.ArgNull, "data");
                return retDTO;
            }
            if (data["fileServerPath"] == null)
            {
                retDTO.success = false;
                retDTO.message = string.Format(Message.ArgNull, "fileServerPath");
                return retDTO;
            }

            if (data["columnMaps"] == null)
            {
                retDTO.success = false;
                retDTO.message = string.Format(Message.ArgNull, "columnMap");
                return retDTO;
            }

            if (data["hasColumnHeader"] == null)
            {
                retDTO.success = false;
                retDTO.message = string.Format(Message.ArgNull, "hasColumnHeader");
                return retDTO;
            }
            // Server folder handed to the service as its save path.
            var savePath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            var fileServerPath = data["fileServerPath"].ToObject<string>();
            var columnMaps = data["columnMaps"].ToObject<List<ImportColumnMap>>();
            var hasColumnHeader = data["hasColumnHeader"].ToObject<bool>();

            // Without branchNo in the body, the logged-in branch is used.
            var branchNo = data["branchNo"] != null ? data["branchNo"].ToObject<string>() : CurrentBranchNo;

            Dictionary<string, dynamic> paramsDic = CreateQueryParamDic(data);
            // Values in this dictionary are JSON tokens taken from the body, which is why ToObject
            // is used to read them. The redirection works as in GetItems.
            var branchNoParam = paramsDic.ContainsKey("branchNoParam") ? paramsDic["branchNoParam"].ToObject<string>() : "";
            if (!string.IsNullOrEmpty(branchNoParam))
            {
                branchNo = paramsDic[branchNoParam].ToObject<string>();
            }

            List<string> failItemNos = null;
            string errItemNo = string.Empty;
            string additionalMessage = string.Empty;
            // The service returns the rows it built and, through out parameters, the invalid item
            // numbers, an extra message and errItemNo, which becomes the message suffix.
            List<TDetailDTO> details = BusAS.GetImportData(fileServerPath, hasColumnHeader, columnMaps, branchNo, paramsDic, CurrentOperId, CurrentBranchNo, out failItemNos, out additionalMessage, savePath, out errItemNo);
            // With no usable rows the message says every record in the file was invalid, and any
            // service message is appended. success is left unchanged.
            if (details == null || details.Count == 0)
            {
                retDTO.message = String.Format("导入文件中都为无效记录，没有数据导入，请确认！");
                if (!string.IsNullOrWhiteSpace(additionalMessage))
                {
                    retDTO.message = retDTO.message + additionalMessage;
                }
            }
            else
            {
                retDTO.details.AddRange(details);
            }
            // When invalid rows exist beside valid ones, the message reports both counts and ends
            // with "|" and errItemNo. For example, 8 rows built and 2 invalid gives
            // "成功导入8个记录，2个记录无效，没有导入！" followed by the extra message and "|" plus errItemNo.
            if (failItemNos.Count > 0)
            {
                if (details.Count == 0)
                {
                    retDTO.message = String.Format("导入文件中都为无效记录，没有数据导入，请确认！");
                    if (!string.IsNullOrWhiteSpace(additionalMessage))
                    {
                        retDTO.message = retDTO.message + additionalMessage;
                    }
                }
                else
                {
                    retDTO.message = string.Format("成功导入{0}个记录，{1}个记录无效，没有导入！", details.Count, failItemNos.Count);
                    if (!string.IsNullOrWhiteSpace(additionalMessage))
                    {
                        retDTO.message = retDTO.message + additionalMessage;
                    }
                    retDTO.message += "|" + errItemNo;
                }
            }
            return retDTO;
        }

        [System.Web.Http.HttpPost]
        public async virtual Task<HttpResponseMessage> ImportItemNo()
        {
            // Get response message
            HttpResponseMessage responseMsg = this.Request.CreateResponse();
            // Init response DTO
            ImportResponseDTO<TDetailDTO> retDTO = new ImportResponseDTO<TDetailDTO>();
            try
            {
                // Form fields are read into a dictionary of strings before the file is uploaded.
                Dictionary<string, dynamic> queryParams = CreateUploadParamsDic();
                // Init save path
                var savePath = HttpContext.Current.Server.MapPath("~/ExportFiles");
                #region/upload file
                // Call upload file
                UploadResult result = await this.Upload();
                // A failed upload returns the upload result itself as JSON, not an
                // ImportResponseDTO.
                if (!result.success)
                {
                    var errJson = JObject.FromObject(result).ToString();
                    responseMsg.Content = new StringContent(errJson, System.Text.Encoding.UTF8, "text/html");
                    return responseMsg;
                }
                #endregion
                #region/import data
                var fileServerPath = result.fileServerPath;
                var fileExtension = result.fileExtension;


                // Falls back to the literal branch "0000" when the form has no branchNo.
                // branchNoParam redirects to another form field, as in GetItems.
                string branchNo = queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "0000";
                var branchNoParam = queryParams.ContainsKey("branchNoParam") ? queryParams["branchNoParam"] : "";
                if (!string.IsNullOrEmpty(branchNoParam))
                {
                    branchNo = queryParams[branchNoParam];
                }

                int importFailNum = 0;
                string errItemNos = string.Empty;
                bool reNameSaveFile = false;
                string additionalMessage = string.Empty;
                // Besides the details, the service reports importFailNum, the invalid item
                // numbers, whether the saved file was renamed, and an extra message.
                var details = BusAS.GetImportNo(fileServerPath, fileExtension, branchNo, queryParams, CurrentOperId, CurrentBranchNo, ref importFailNum, ref errItemNos, savePath, ref reNameSaveFile, ref additionalMessage);
                var relSuccNum = 0;
                if (details != null && details.Count > 0)
                {
                    relSuccNum = details.Count;
                    retDTO.details.AddRange(details);
                    // A renamed save file reduces importFailNum by one before the counts are
                    // compared.
                    if (reNameSaveFile)
                    {
                        importFailNum--;
                    }

                    // importFailNum is treated as the total row count, so invalid = importFailNum
                    // − relSuccNum. For example, 10 with 7 details reports 7 imported and 3
                    // invalid, followed by "|" and the invalid item numbers. When the difference
                    // is 0, the same text is built but no item list is appended.
                    if (importFailNum - relSuccNum == 0)
                    {
                        retDTO.message = "成功导入" + relSuccNum + "个记录," + (importFailNum - relSuccNum) + "个记录无效,没有导入！";
                        if (!string.IsNullOrWhiteSpace(additionalMessage))
                        {
                            retDTO.message += additionalMessage;
                        }
                    }
                    else
                    {
                        retDTO.message = "成功导入" + relSuccNum + "个记录," + (importFailNum - relSuccNum) + "个记录无效,没有导入！";
                        if (!string.IsNullOrWhiteSpace(additionalMessage))
                        {
                            retDTO.message += additionalMessage;
                        }
                        retDTO.message += "|" + errItemNos;
                    }
                }
                else
                {
                    // No rows built: the message says all records were invalid, and success is
                    // left unchanged.
                    retDTO.message = string.Format("导入文件中都为无效记录，没有数据导入，请确认！");
                    if (!string.IsNullOrWhiteSpace(additionalMessage))
                    {
                        retDTO.message = retDTO.message + additionalMessage;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
            }
            // Both success and exception paths end here, with the DTO serialized as text/html.
            var fff = JObject.FromObject(retDTO).ToString();
            responseMsg.Content = new StringContent(fff, System.Text.Encoding.UTF8, "text/html");
            return responseMsg;
        }

        [System.Web.Http.HttpPost]
        public async virtual Task<HttpResponseMessage> UploadFile()
        {
            HttpResponseMessage responseMsg = this.Request.CreateResponse();
            UploadFileResponseDTO retDTO = new UploadFileResponseDTO();
            try
            {
                Dictionary<string, dynamic> queryParams = CreateUploadParamsDic();
                // Without the hasColumnHeader form field the response is plain text, not JSON.
                if (!queryParams.ContainsKey("hasColumnHeader"))
                {
                    responseMsg.Content = new StringContent("参数【hasColumnHeader】缺失！", System.Text.Encoding.UTF8, "text/html");
                    return responseMsg;
                }
                UploadResult result = await this.Upload();
                if (!result.success)
                {
                    var errJson = JObject.FromObject(result).ToString();
                    responseMsg.Content = new StringContent(errJson, System.Text.Encoding.UTF8, "text/html");
                    return responseMsg;
                }
                var fileServerPath = result.fileServerPath;
                var fileExtension = result.fileExtension;
                // The form value must be "true" or "false" (any case) for Convert.ToBoolean. Other
                // text throws and ends up in the message.
                bool hasColumnHeader = Convert.ToBoolean(queryParams["hasColumnHeader"]);
                // The header flag decides whether the first row supplies column names.
                var columns = BusAS.GetImportColumns(fileServerPath, fileExtension, hasColumnHeader);
                if (columns != null && columns.Count > 0)
                {
                    retDTO.columns.AddRange(columns);
                }
                retDTO.fileServerPath = fileServerPath;
                retDTO.fileExtension = fileExtension;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
            }
            var json = JObject.FromObject(retDTO).ToString();
            responseMsg.Content = new StringContent(json, System.Text.Encoding.UTF8, "text/html");
            return responseMsg;
        }

        [System.Web.Http.HttpPost]
        public virtual ImportResponseDTO<TDetailDTO> BatchScanInsert([FromBody]JObject data)
        {
            ImportResponseDTO<TDetailDTO> retDTO = new ImportResponseDTO<TDetailDTO>();
            List<TItemDTO> details;
            TDetailDTO detail = default(TDetailDTO);
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["scanParams"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "branchNo");
                    return retDTO;
                }
                if (data["scanParams"]["branchNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "branchNo");
                    return retDTO;
                }
                if (data["scanParams"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "dBranchNo");
                    return retDTO;
                }

                // The details come in as item DTOs, and each one's item_no serves as the barcode
                // and its real_qty as the quantity.
                details = data["details"].ToObject<List<TItemDTO>>();
                var branchNo = data["scanParams"]["branchNo"].ToObject<string>();
                var branchNoParam = data["scanParams"]["branchNoParam"] == null ? "" : data["scanParams"]["branchNoParam"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNoParam))
                {
                    branchNo = data["scanParams"][branchNoParam].ToObject<string>();
                }
                string message = "";
                // Service parameters come from scanParams only, not from the whole body.
                JObject queryParams = (JObject)data["scanParams"];
                var queryParamsDic = CreateQueryParamDic(queryParams);
                List<string> lstRepeatItemNo = new List<string>();
                List<string> lstRepeatItemMsg = new List<string>();
                foreach (var itemTemp in details)
                {
                    var itemBarcode = itemTemp.item_no;
                    decimal? qty = itemTemp.real_qty;
                    // One service call per item, all sharing the same message variable. Counts
                    // other than 0 and 1 neither add a detail nor record a failure.
                    int itemCount = BusAS.GetScanDetail(branchNo, itemBarcode, qty, queryParamsDic, CurrentOperId, CurrentBranchNo, out detail, ref message);
                    if (itemCount == 1)
                    {
                        retDTO.details.Add(detail);
                    }
                    // A count of 0 records the barcode and the service message, as the source
                    // comment says for duplicate barcodes.
                    if (itemCount == 0)//重复的条码不能再次添加
                    {
                        lstRepeatItemNo.Add(itemBarcode);
                        lstRepeatItemMsg.Add(message);
                    }
                }
                // The message is "barcodes#messages", each list joined by "|". For example,
                // failures A and B with messages m1 and m2 give "A|B#m1|m2". When nothing was
                // added, success is false, and with no failures either the message says there are
                // no items.
                if (retDTO.details.Count <= 0)
                {
                    retDTO.success = false;
                    if (lstRepeatItemNo.Count <= 0)
                    {
                        retDTO.message = "没有商品";
                    }
                    else if (lstRepeatItemNo.Count == 1)
                    {
                        retDTO.message = lstRepeatItemNo.First() + "#" + lstRepeatItemMsg.First();
                    }
                    else
                    {
                        retDTO.message = String.Join("|", lstRepeatItemNo.ToArray()) + "#" + String.Join("|", lstRepeatItemMsg.ToArray());
                    }
                }
                else
                {
                    // Partial success leaves success unchanged and still lists the failed barcodes
                    // in the same format.
                    if (lstRepeatItemNo.Count > 0)
                    {

                        retDTO.message = String.Join("|", lstRepeatItemNo.ToArray()) + "#" + String.Join("|", lstRepeatItemMsg.ToArray());
                    }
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

        //点击批量录入时，提示商品种类超过保存参数设置的progressBar
        [System.Web.Http.HttpPost]
        public ValidateMasterResponseDTO ValidateBeforeBatchInputDetails([FromBody]JObject data)
        {
            // The service decides from the body's parameters and the logged-in operator and
            // branch. A false result returns its message with success false.
            ValidateMasterResponseDTO retDTO = new ValidateMasterResponseDTO();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                var message = "";
                var queryParams = CreateQueryParamDic(data);
                if (!BusAS.ValidateBeforeBatchInputDetails(queryParams, CurrentOperId, CurrentBranchNo, ref message))
                {
                    retDTO.success = false;
                    retDTO.message = message;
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


        #region/validator
        [System.Web.Http.HttpPost]
        public ValidateMasterResponseDTO ValidateItemNoIsOrNotFreshNo([FromBody]JObject data)
        {
            // Unlike the other validators, success is set explicitly to the service result, and
            // the service message is returned in both cases.
            ValidateMasterResponseDTO retDTO = new ValidateMasterResponseDTO();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                var message = "";
                var queryParams = CreateQueryParamDic(data);
                if (BusAS.ValidateItemNoIsOrNotFreshNo(queryParams, ref message))
                {
                    retDTO.success = true;
                    retDTO.message = message;
                }
                else
                {
                    retDTO.success = false;
                    retDTO.message = message;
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
        #endregion

        [System.Web.Http.HttpPost]
        public virtual QueryListResponseDTO<TDetailDTO> ImportVoucherOrderDetails([FromBody]JObject data)
        {
            // Loads detail rows from a voucher. A non-empty branchNo selects the overload that
            // filters by branch, and otherwise no branch is passed.
            QueryListResponseDTO<TDetailDTO> queryDTO = new QueryListResponseDTO<TDetailDTO>();
            try
            {
                if (data == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "data");
                    return queryDTO;
                }
                if (data["voucherNo"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "voucherNo");
                    return queryDTO;
                }
                string branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }
                string voucherNo = data["voucherNo"].ToObject<string>();
                int rowCount = 0;
                List<TDetailDTO> mstDTOs = new List<TDetailDTO>();
                if (string.IsNullOrEmpty(branchNo))
                {
                    mstDTOs = BusAS.ImportVoucherOrderDetails(voucherNo, null, null, out rowCount);
                }
                else
                {
                    // Both overloads receive null for two further arguments. rowCount is received
                    // but not used here.
                    mstDTOs = BusAS.ImportVoucherOrderDetails(voucherNo, branchNo, null, null, out rowCount);
                }
                if (mstDTOs.Count > 0)
                {
                    queryDTO.data.AddRange(mstDTOs);
                }
                return queryDTO;
            }
            catch (Exception ex)
            {
                queryDTO.success = false;
                queryDTO.message = ex.Message;
                return queryDTO;
            }
        }

        [System.Web.Http.HttpPost]
        public virtual QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            // Resolves a branch from a typed code. Exactly one match returns the branch, several
            // matches return only the count with data null, and none returns a
            // not-found-or-no-permission message.
            QueryOneResponseDTO<BranchDTO> queryDTO = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "data");
                    return queryDTO;
                }
                if (data["id"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "id");
                    return queryDTO;
                }
                if (data["tradeType"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "tradeType");
                    return queryDTO;
                }
                if (data["filterTradeType"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "filterTradeType");
                    return queryDTO;
                }
                if (data["clsNo"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "clsNo");
                    return queryDTO;
                }
                if (data["type"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "type");
                    return queryDTO;
                }
                var id = data["id"].ToObject<string>();
                // A blank or whitespace id is rejected. The format call has no placeholder, so id
                // does not appear in the text.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format("请输入查询编码！", id);
                    return queryDTO;
                }
                // These login values are added to the parameters built from the body.
                // Dictionary.Add throws if the body already used one of these keys, and the catch
                // then reports that error.
                var queryParams = CreateQueryParamDic(data);
                queryParams.Add("loginBranchNo", CurrentBranchNo);
                queryParams.Add("branchHeader", Gvar.BranchHeader);
                // The login trade type comes from Gvar here, while QueryBranches uses
                // CurrentBranchTradeType.
                queryParams.Add("loginTradeType", Gvar.TradeType);
                var branchs = BusAS.QueryBranchById(id, IsAreaLogin, CurrentAreaNo, queryParams);
                if (branchs != null && branchs.Count > 0)
                {
                    if (branchs.Count > 1)
                    {
                        queryDTO.data = null;
                        queryDTO.count = branchs.Count;
                    }
                    else
                    {
                        queryDTO.data = branchs[0];
                        queryDTO.count = branchs.Count;
                    }
                }
                else
                {
                    queryDTO.data = null;
                    queryDTO.count = 0;
                    queryDTO.message = string.Format("【{0}】不存在或没有权限！", id);
                }
                return queryDTO;
            }
            catch (Exception ex)
            {
                queryDTO.success = false;
                queryDTO.message = ex.Message;
                return queryDTO;
            }
        }
        /// <summary>
        /// QueryBranches
        /// </summary>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public virtual GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            // Lists branches for a picker. rows and page are required but reach the service only
            // through the parameter dictionary, because the explicit paging arguments are null.
            GridResponseDTO<BranchDTO> queryDTO = new GridResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "data");
                    return queryDTO;
                }
                if (data["rows"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "rows");
                    return queryDTO;
                }
                if (data["page"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "page");
                    return queryDTO;
                }
                if (data["tradeType"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "tradeType");
                    return queryDTO;
                }
                if (data["filterTradeType"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "tradeType");
                    return queryDTO;
                }
                if (data["clsNo"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "clsNo");
                    return queryDTO;
                }
                var queryParams = CreateQueryParamDic(data);
                queryParams.Add("loginBranchNo", CurrentBranchNo);
                queryParams.Add("loginTradeType", CurrentBranchTradeType);
                queryParams.Add("branchHeader", Gvar.BranchHeader);
                int rowCount = 0;
                var branchs = BusAS.QueryBranches(IsAreaLogin, CurrentAreaNo, queryParams, null, null, out rowCount);
                if (branchs != null && branchs.Count > 0)
                {
                    queryDTO.rows.AddRange(branchs);
                }
                // total is the number of rows returned, not the service's rowCount.
                queryDTO.total = queryDTO.rows.Count;
                return queryDTO;
            }
            catch (Exception ex)
            {
                queryDTO.success = false;
                queryDTO.message = ex.Message;
                return queryDTO;
            }
        }
        /// <summary>
        /// QueryBranchAreas
        /// </summary>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public TreeResponseDTO<BranchAreaDTO> QueryBranchAreas([FromBody]JObject data)
        {
            // Loads one level of the branch-area tree for parent pid. pid is echoed back so the
            // client knows which node to attach the children to.
            TreeResponseDTO<BranchAreaDTO> queryDTO = new TreeResponseDTO<BranchAreaDTO>();
            try
            {
                if (data == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "data");
                    return queryDTO;
                }
                var pid = data["pid"].ToObject<string>();
                var queryParams = CreateQueryParamDic(data);
                // The current area is added only when the body did not already provide
                // CurrentAreaNo.
                if (!queryParams.ContainsKey("CurrentAreaNo"))
                {
                    queryParams.Add("CurrentAreaNo", CurrentAreaNo);
                }
                int rowCount = 0;
                queryDTO.pid = pid;
                var modelList = BusAS.QueryBranchAreas(IsAreaLogin, CurrentAreaNo, queryParams, null, null, ref rowCount);
                if (modelList != null && modelList.Count > 0)
                {
                    // Every node is created in the "closed" state with the area DTO attached, so
                    // children of each node are fetched by another call with its id as pid.
                    var nodeList = modelList.Select(a => TreeNode<BranchAreaDTO>.NewNode(a.id, a.name, "closed", a)).ToList();
                    queryDTO.nodes.AddRange(nodeList);
                }
                return queryDTO;
            }
            catch (Exception ex)
            {
                queryDTO.success = false;
                queryDTO.message = ex.Message;
                return queryDTO;
            }
        }

        [System.Web.Http.HttpPost]
        public QueryListResponseDTO<TDetailDTO> CompletePriceInfo([FromBody]JObject data)
        {
            QueryListResponseDTO<TDetailDTO> queryDTO = new QueryListResponseDTO<TDetailDTO>();
            try
            {
                if (data == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "data");
                    return queryDTO;
                }
                if (data["branchNo"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "branchNo");
                    return queryDTO;
                }
                if (data["itemNos"] == null)
                {
                    queryDTO.success = false;
                    queryDTO.message = string.Format(Message.ArgNull, "itemNos");
                    return queryDTO;
                }
                bool dealSelectItems = false;
                if (data["dealSelectItems"] != null)
                {
                    dealSelectItems = data["dealSelectItems"].ToObject<bool>();
                }
                bool isProCodeOpen = false;
                if (data["isProCodeOpen"] != null)
                {
                    isProCodeOpen = data["isProCodeOpen"].ToObject<bool>();
                }
                bool requirePlace = false;
                if (data["requirePlace"] != null)
                {
                    requirePlace = data["requirePlace"].ToObject<bool>();
                }
                var branchNo = data["branchNo"].ToObject<string>();
                // itemNos must be a JSON array of strings, and it is deserialized from the token's
                // text.
                var itemNos = JsonConvert.DeserializeObject<List<string>>(data["itemNos"].ToString());
                var queryParams = CreateQueryParamDic(data);
                // The virtual CompleteItemsValidPriceInfo lets each sheet type supply its own
                // pricing. The base version returns bare rows.
                var queryResult = CompleteItemsValidPriceInfo(branchNo, CurrentOperId, CurrentBranchNo, queryParams, itemNos);
                if (queryResult.Count > 0)
                {
                    if (dealSelectItems)
                    {
                        if (isProCodeOpen)
                        {
                            // Product codes are copied only when both dealSelectItems and
                            // isProCodeOpen are true. First throws if an item has no product-code
                            // entry, and the catch reports that error.
                            var lstPro = CompleteItemsProCodeName(itemNos);
                            queryResult.ForEach(t =>
                                {
                                    var itm = lstPro.First(s => s.item_no == t.item_no);
                                    t.pro_code1 = itm.pro_code1;
                                    t.pro_code2 = itm.pro_code2;
                                    t.pro_code3 = itm.pro_code3;
                                    t.pro_code4 = itm.pro_code4;
                                    t.pro_code5 = itm.pro_code5;
                                    t.pro_code6 = itm.pro_code6;
                                });
                        }
                    }
                    queryDTO.data = queryResult;
                }
                return queryDTO;
            }
            catch (Exception ex)
            {
                queryDTO.success = false;
                queryDTO.message = ex.Message;
                return queryDTO;
            }
        }

        /// <summary>
        /// Default: one detail per item number with only item_no set, in the input order, with
        /// duplicates kept. Overrides add real prices.
        /// </summary>
        protected virtual List<TDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            var retDTO = new List<TDetailDTO>();
            itemNos.ForEach(p =>
            {
                retDTO.Add(new TDetailDTO { item_no = p });
            });
            return retDTO;
        }

        //价格完善后，获取商品的货品名称
        protected virtual List<ProCodeDTO> CompleteItemsProCodeName(List<string> itemNos)
        {
            // Looks up the product-code names for the given items through the service.
            var lstProCode = BusAS.GetProcodeName(itemNos);
            return lstProCode;
        }

        [System.Web.Http.HttpPost]
        public virtual QueryOneResponseDTO<TDetailDTO> ScanInsert([FromBody]JObject data)
        {
            QueryOneResponseDTO<TDetailDTO> retDTO = new QueryOneResponseDTO<TDetailDTO>();
            string itemBarcode;
            decimal? qty;
            string branchNo;
            string branchNoParam;
            TDetailDTO detail = default(TDetailDTO);
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["itemBarcode"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "itemBarcode");
                    return retDTO;
                }
                if (data["qty"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "qty");
                    return retDTO;
                }
                if (data["branchNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "branchNo");
                    return retDTO;
                }

                itemBarcode = data["itemBarcode"].ToObject<string>();
                // qty is nullable, so a JSON null quantity is passed to the service as null.
                qty = data["qty"].ToObject<decimal?>();
                branchNo = data["branchNo"].ToObject<string>();
                branchNoParam = data["branchNoParam"] == null ? "" : data["branchNoParam"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNoParam))
                {
                    branchNo = data[branchNoParam].ToObject<string>();
                }
                string message = "";
                var queryParamsDic = CreateQueryParamDic(data);
                int itemCount = BusAS.GetScanDetail(branchNo, itemBarcode, qty, queryParamsDic, CurrentOperId, CurrentBranchNo, out detail, ref message);
                if (itemCount == 1)
                {
                    retDTO.data = detail;
                }
                if (itemCount == 0)
                {
                    retDTO.success = false;
                    retDTO.message = message;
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


        [System.Web.Http.HttpPost]
        public QueryOneResponseDTO<ReferenceInfoDTO> LoadReferenceInfo([FromBody]JObject data)
        {
            QueryOneResponseDTO<ReferenceInfoDTO> retDTO = new QueryOneResponseDTO<ReferenceInfoDTO>();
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
                if (data["itemNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "itemNo");
                    return retDTO;
                }
                if (data["supplyNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "supplyNo");
                    return retDTO;
                }
                var itemNo = data["itemNo"].ToObject<string>();
                var branchNo = data["branchNo"].ToObject<string>();
                // An empty item number returns a zero-filled DTO without calling the service.
                if (string.IsNullOrEmpty(itemNo))
                {
                    //不需检索库存等信息，因为检索使用的是商品编码本身
                    retDTO.data = new ReferenceInfoDTO()
                    {
                        item_no = "",
                        item_name = "",
                        item_subno = "",
                        main_supcust = "",
                        stock_qty = 0,
                        other_stock = 0,
                        sale_price = 0,
                        price = 0,
                        scheme_price = 0
                    };
                    retDTO.success = true;
                    return retDTO;
                }
                else
                {
                    var queryParams = CreateQueryParamDic(data);
                    // The login branch is passed as CurrentLoginBranchNo, separately from the
                    // requested branchNo.
                    queryParams.Add("CurrentLoginBranchNo", CurrentBranchNo);
                    var result = BusAS.LoadReferenceInfo(itemNo, branchNo, CurrentStockNo, CurrentOperId, queryParams);

                    // Price rights are applied to the result before it is returned. The base hook
                    // does nothing.
                    PriceRightsFilter(result);//价格权限(动态使用过滤key)

                    retDTO.data = result;
                    retDTO.success = true;
                    return retDTO;
                }
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }


        /// <summary>
        /// Override to clear or mask price fields on the reference DTO according to the operator's
        /// price rights.
        /// </summary>
        protected virtual void PriceRightsFilter(ReferenceInfoDTO obj)
        {
        }
        [System.Web.Http.HttpPost]
        public GridResponseDTO<t_im_barcode_stock> LoadBarcodeStock([FromBody]JObject data)
        {
            GridResponseDTO<t_im_barcode_stock> retDTO = new GridResponseDTO<t_im_barcode_stock>();
            try
            {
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
                if (data["itemNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "itemNo");
                    return retDTO;
                }
                if (data["branchNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "branchNo");
                    return retDTO;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                rows = loadAll ? null as int? : rows;
                page = loadAll ? null as int? : page;
                var branchNo = data["branchNo"].ToObject<string>();
                var totalCount = 0;
                var queryParams = CreateQueryParamDic(data);
                var query = BusAS.LoadBarcodeStock(branchNo, queryParams, page, rows, out totalCount);
                // The query is materialized once, so the count and the rows come from the same
                // result.
                var arr = query.ToList();
                if (loadAll)//loadsheet must know how many items loaded
                {
                    totalCount = arr.Count();
                }
                if (arr != null && arr.Count > 0)
                {
                    retDTO.rows.AddRange(arr);
                    retDTO.total = totalCount;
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
        [System.Web.Http.HttpPost]
        public QueryOneResponseDTO<PosPrintDTO> PosPrint([FromBody]JObject data)
        {
            QueryOneResponseDTO<PosPrintDTO> retDTO = new QueryOneResponseDTO<PosPrintDTO>();
            if (data == null)
            {
                retDTO.success = false;
                retDTO.message = string.Format(Message.ArgNull, "data");
                return retDTO;
            }
            if (data["sheetNo"] == null)
            {
                retDTO.success = false;
                retDTO.message = string.Format(Message.ArgNull, "sheetNo");
                return retDTO;
            }
            if (data["menuId"] == null)
            {
                retDTO.success = false;
                retDTO.message = string.Format(Message.ArgNull, "menuId");
                return retDTO;
            }
            var posPath = HttpContext.Current.Server.MapPath("~/eShopFS5POS.ini");
            // Both keys were checked above, so the null fallbacks here never apply.
            var sheetNo = data["sheetNo"] == null ? "" : data["sheetNo"].ToObject<string>();
            var menuId = data["menuId"] == null ? "" : data["menuId"].ToObject<string>();
            string message = "";
            var posInfo = BusAS.PosPrint(posPath, CurrentBranchNo, menuId, sheetNo, CurrentOperId, CurrentBranchTradeType, ref message, "");
            // Any non-empty service message counts as failure, even if print data came back.
            if (!string.IsNullOrEmpty(message))
            {
                retDTO.success = false;
                retDTO.message = message;
            }
            else
            {
                retDTO.data = posInfo;
            }
            return retDTO;
        }
        #endregion
        #region/StopSheet
        [System.Web.Http.HttpPost]
        public StopResponseDTO<TMasterDTO> StopSheet([FromBody]JObject data)
        {
            StopResponseDTO<TMasterDTO> retDTO = new StopResponseDTO<TMasterDTO>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["master"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "master");
                    return retDTO;
                }
                if (data["details"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "details");
                    return retDTO;
                }
                var message = "";
                var masterDTO = data["master"].ToObject<TMasterDTO>();
                var detailDTOs = data["details"].ToObject<List<TDetailDTO>>();
                var result = BusAS.StopSheet(masterDTO, detailDTOs, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref message);
                if (result == null)
                {
                    retDTO.success = false;
                    // A message containing the localized Entity Framework text about refreshing
                    // ObjectStateManager entries, which comes from a concurrency conflict, is
                    // replaced with "the sheet's state has changed, please reopen it".
                    if (message.Contains("刷新 ObjectStateManager 项"))
                    {
                        message = "当前单据状态已更新，请重新进入！";
                    }
                    retDTO.message = message;
                }
                // On failure master is null, because it is set to the result either way.
                retDTO.master = result;
                return retDTO;

            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }
        #endregion
        #region/BatchStopSheet

        [System.Web.Http.HttpPost]
        public BatchStopResponseDTO BatchStopSheet([FromBody]JObject data)
        {
            BatchStopResponseDTO retDTO = new BatchStopResponseDTO();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["sheetNoList"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "sheetNoList");
                    return retDTO;
                }
                var sheetNoList = data["sheetNoList"].ToObject<List<string>>();
                string msg = "";
                var res = BusAS.BatchStopSheet(sheetNoList, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref msg);
                if (!res)
                {
                    retDTO.success = false;
                    retDTO.message = msg;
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
        #endregion
        #region/system setting
        [System.Web.Http.HttpPost]
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("printAfterApprove", BusAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", BusAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", BusAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("printBranch", BusAS.PrintBranch));
            setting.Add(new JProperty("autoSave", BusAS.AutoSave));
        }
        #endregion

        #region/override for bus's get sheet
        /// <summary>
        /// Adds approval and branch-visibility filters to the base sheet filters. Operator "1001"
        /// gets only the approval filter.
        /// </summary>
        protected override List<Expression<Func<TMaster, bool>>> CreateWhereExpression(JObject data)
        {
            var whereExpression = base.CreateWhereExpression(data);

            //申请单据类
            if (data["approved"] != null)
            {
                // Compared in upper case: "ALL" adds nothing, "TRUE" keeps approve_flag "1", and
                // any other value, such as "false", keeps every other flag.
                var approved = data["approved"].ToObject<string>().ToUpper();
                switch (approved)
                {
                    case "ALL":
                        break;
                    case "TRUE":
                        {
                            whereExpression.Add(m => m.approve_flag == "1");
                        }
                        break;
                    default:
                        {
                            whereExpression.Add(m => m.approve_flag != "1");
                        }
                        break;
                }
            }
            if (CurrentOperId != "1001")
            {
                var dbCtx = new EvmetorRepository();
                // Self-join: each branch a with trade_type "1" is paired with every branch b whose
                // first four characters equal a's number. The query yields all b numbers, so for a
                // = "0101" both "0101" and "010101" are returned.
                var parentQuery = dbCtx.t_bd_branch_info.Join(dbCtx.t_bd_branch_info, a => a.branch_no, b => b.branch_no.Substring(0, 4), (a, b) => new { a = a, b = b }).Where(t => t.a.trade_type == "1").Select(t => t.b.branch_no);

                // A trade-type-1 login branch narrows these to numbers starting with its own
                // branch number.
                if (CurrentBranchTradeType == "1")
                {
                    parentQuery = parentQuery.Where(a => a.StartsWith(CurrentBranchNo));
                }
                var lstParent = new List<string>();
                // The query is materialized to a list so the following queries and predicates can
                // use it in Contains.
                if (parentQuery.Any())
                {
                    lstParent = parentQuery.ToList();
                }
                var lstChild = new List<string>();
                // Branches whose branch_header is in lstParent and whose trade_type is not "5",
                // expanded by the same four-character join to every branch beneath them.
                var childQuery = dbCtx.t_bd_branch_info.Where(a => a.trade_type != "5" && lstParent.Contains(a.branch_header)).Select(a => a.branch_no);
                childQuery = childQuery.Join(dbCtx.t_bd_branch_info, a => a, b => b.branch_no.Substring(0, 4), (a, b) => b.branch_no);

                if (childQuery.Any())
                {
                    lstChild = childQuery.ToList();
                }
                // Area login: only sheets whose branch prefix is in the operator's granted list,
                // minus the lstChild branches.
                if (IsAreaLogin)
                {
                    IOperGrantService grant = new OperGrantService();
                    var grantBranch = grant.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    var grantBraList = grantBranch.GrantBranchNoList();
                    whereExpression.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                    whereExpression.Add(e => !lstChild.Contains(e.branch_no));
                }
                else if (CurrentBranchNo == "0000")
                {
                    whereExpression.Add(e => !lstChild.Contains(e.branch_no));
                }
                else if (CurrentBranchTradeType == "1")//通过CurrentBranchNo来搜索不行，因为存在审核单，查的时候就丢失了
                {
                    whereExpression.Add(e => lstChild.Contains(e.branch_no) || lstParent.Contains(e.branch_no));
                }
                else
                {
                    // Other branches see sheets whose branch_flag starts with their number, plus
                    // approved sheets for their branch made elsewhere. For example, sheet_no
                    // "AB0002…" has Substring(2, 4) "0002", which marks it as made elsewhere when
                    // the login branch is "0001".
                    whereExpression.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo || (m.sheet_no.Substring(2, 4) != CurrentBranchNo && m.branch_no.Substring(0, 4) == CurrentBranchNo && m.approve_flag == "1"));
                }
            }
            return whereExpression;
        }

        /// <summary>
        /// Same approval filter for t_im_sheet_master queries. Branch visibility here skips the
        /// parent and child lookups. Area login limits by granted branch prefixes, and any branch
        /// other than "0000" also sees approved sheets where it is the destination (d_branch_no).
        /// </summary>
        protected List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpressionMD(JObject data)
        {
            var whereExpression = base.CreateWhereExpressionMD(data);

            //申请单据类
            if (data["approved"] != null)
            {
                var approved = data["approved"].ToObject<string>().ToUpper();
                switch (approved)
                {
                    case "ALL":
                        break;
                    case "TRUE":
                        {
                            whereExpression.Add(m => m.approve_flag == "1");
                        }
                        break;
                    default:
                        {
                            whereExpression.Add(m => m.approve_flag != "1");
                        }
                        break;
                }
            }

            if (CurrentOperId != "1001")
            {
                if (IsAreaLogin)
                {
                    IOperGrantService grant = new OperGrantService();
                    var grantBranch = grant.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    var grantBraList = grantBranch.GrantBranchNoList();
                    whereExpression.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                }
                else if (CurrentBranchNo != "0000")
                {
                    whereExpression.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo ||
                        (m.sheet_no.Substring(2, 4) != CurrentBranchNo &&
                        (m.branch_no.Substring(0, 4) == CurrentBranchNo || m.d_branch_no.Substring(0, 4) == CurrentBranchNo) &&
                        m.approve_flag == "1"));
                }
            }
            return whereExpression;
        }


        //根据单据头实体获取创建条件表达式
        public virtual Expression<Func<TMaster, bool>> CreateGrantBranchForVoucher()
        {
            IOperGrantService operGrantService = new OperGrantService();
            var grantBranchOfMasterDataChange = operGrantService.GetGrantBranch(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
            if (grantBranchOfMasterDataChange.IsAllBranch)
            {
                //判断是否由权限控制
                var tempParamter = Expression.Parameter(typeof(TMaster), "t");//参数
                return Expression.Lambda<Func<TMaster, bool>>(Expression.Constant(true), tempParamter);
            }
            else
            {
                var branchNoList = grantBranchOfMasterDataChange.GrantBranchNoList();
                return t => branchNoList.Contains(t.branch_no.Substring(0, 4));
            }
        }
        #endregion

        #region this is private band
        /// <summary>
        /// Passes the import lists, message and focus helper straight to the service so derived
        /// controllers can change them before items are imported.
        /// </summary>
        protected virtual void BeforeImportAsItems(TMasterDTO mstDTO, List<TDetailDTO> detDTOs, List<TDetailDTO> insertedDTOs, List<TDetailDTO> deletedDTOs, List<TDetailDTO> updatedDTOs, List<TDetailDTO> validDetails, ref String message, FocusHelper focus)
        {
            BusAS.BeforeImportAsItems(mstDTO, detDTOs, insertedDTOs, deletedDTOs, updatedDTOs, validDetails, ref message, focus);
        }
        #endregion
        /// <summary>
        /// Collects the multipart form fields from the underlying HttpContextBase stored under
        /// MS_HttpContext. Only the first value of a repeated field is kept, and a field with no
        /// values maps to null. Callers hold the result as Dictionary&lt;string, dynamic&gt;, which
        /// is the same runtime type.
        /// </summary>
        protected virtual Dictionary<string, object> CreateUploadParamsDic()
        {
            Dictionary<string, object> paramsDic = new Dictionary<string, object>();
            var request = (HttpContextBase)Request.Properties["MS_HttpContext"];
            NameValueCollection nvcForm = request.Request.Form;
            foreach (var key in nvcForm.Keys)
            {
                string[] values = nvcForm.GetValues(key.ToString());
                paramsDic.Add(key.ToString(), values.Any() ? values[0] : null);
            }
            return paramsDic;
        }
    }
}
