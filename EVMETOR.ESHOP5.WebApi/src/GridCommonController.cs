/*
 * Serves the HTTP endpoints that save, restore and load per-operator grid column settings, handing
 * all storage to the GridCommonAppService held by the base controller. Each endpoint reads named
 * keys from a JSON body. It then calls the service with the current operator id and returns a
 * response whose success and message fields report failure, because every exception is caught and
 * never rethrown. A "YunReport" flag is replaced by the base name of the report file resolved from
 * sheetType before it reaches the service. For the order-style grid flags, the loaded columns are
 * reshaped to match the requested grid pattern. LoadGridColumns also stores any non-blank pattern
 * afterwards, and GetSheetPattern reads a pattern for a flag and operator back from the service.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Yun;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi {

    /// <summary>
    /// Generic response that adds a typed master payload to the common success and message fields
    /// of BaseResponseDTO.
    /// </summary>
    public class StopResponseDTO<TMasterDTO> : BaseResponseDTO {

        public TMasterDTO master { get; set; }
    }

    public class GridCommonController : BaseController {

        public GridCommonController()
            : base(new GridCommonAppService()) {
        }

        /// <summary>
        /// Typed view of BaseAS; the cast holds because the constructor always passes a
        /// GridCommonAppService to the base.
        /// </summary>
        private GridCommonAppService _gridAS { get { return (GridCommonAppService)BaseAS; } }

        /// <summary>
        /// Stores the column layout posted by the client for one grid. The body must carry
        /// "configs" (an array of GridColumnDTO) and "flag"; "sheetType" is also needed when flag
        /// is "YunReport".
        /// </summary>
        [HttpPost]
        public virtual SaveConfigResponseDTO SaveGridConfig([FromBody] JObject data) {
            SaveConfigResponseDTO response = new SaveConfigResponseDTO();
            try {
                // Validation failures return early with a formatted ArgNull message naming the
                // missing key, and the service is not called.
                if (data == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                if (data["configs"] == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "configs");
                    return response;
                }
                if (data["flag"] == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "flag");
                    return response;
                }
                
                string errMsg = "";
                // Deserialises the whole column array. A malformed entry throws here, and the
                // catch below turns it into a failure response.
                List<GridColumnDTO> columns = data["configs"].ToObject<List<GridColumnDTO>>();
                List<GridColumnDTO> dataBaseColumns = new List<GridColumnDTO>();
                //跳过动态列的保存处理
                string flag = data["flag"].ToObject<string>();
                // For these report flags, columns that are not persisted are dropped before
                // saving. Example: fields [item_no, "", sale, stock, qty] are saved as [item_no,
                // qty].
                if (flag == "RptStockQueryBarcodeHorizontal"
                    || flag == "RptStockQueryHorizontal"
                    || flag == "RptSaleSummarySizeHorizontal"
                    || flag == "RptSaleSummaryAndStockSizeHorizontal"
                    || flag == "RptSaleSummaryAndStockBranchHorizontal"
                    || flag == "RptSaleSummaryAndStockHorizontal"
                    || flag == "RptCustStockSaleSummary"
                    || flag == "RptCustStockSaleItemSummary") {
                    foreach (GridColumnDTO column in columns) {
                        // Only the exact empty string is excluded; a column whose field is null
                        // compares unequal to every literal and is kept.
                        if (column.field != "" &&
                            column.field != "item_picture" &&
                            column.field != "sale" &&
                            column.field != "stock") {
                            dataBaseColumns.Add(column);
                        }
                    }
                } else {
                    // Every other flag saves the posted list as is; this is the same list object,
                    // not a copy.
                    dataBaseColumns = columns;
                }

                YunReportFile reportFile;
                // When flag is "YunReport", sheetType must be present. If it is missing,
                // data["sheetType"] is null, ToString throws, and the catch block reports the
                // exception text.
                if (flag == "YunReport") {
                    //云报表保存处理
                    reportFile = YunReportUtils.GetReportFileInfo(data["sheetType"].ToString(), YunReportFileType.RawSql);
                    // The save key becomes the report file's base name, and each column's own flag
                    // is overwritten to match, so the rows and the key agree.
                    flag = reportFile.LocalFileBaseName;
                    foreach (GridColumnDTO item in dataBaseColumns) {
                        item.flag = flag;
                    }
                }
                // The service fills errMsg by ref when it reports failure, and that text becomes
                // the response message.
                if (!_gridAS.SaveColumnSetting(dataBaseColumns, flag, CurrentOperId, ref errMsg)) {
                    response.success = false;
                    response.message = errMsg;
                    return response;
                }

                return response;
            }
            catch (Exception ex) {

                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Restores the default column set for a grid and returns it with the same pattern-specific
        /// reshaping that LoadGridColumns applies. Unlike the Load endpoints, it requires
        /// sheetType.
        /// </summary>
        public LoadGridColumnsResponseDTO RecoverDefaultColumnsSetting([FromBody] JObject data) {
            LoadGridColumnsResponseDTO response = new LoadGridColumnsResponseDTO();
            try {
                if (data == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["flag"] == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "flag");
                    return response;
                }
                // ToObject returns null for an explicit JSON null; only a missing key is caught by
                // the check above.
                string flag = data["flag"].ToObject<string>();
                if (data["sheetType"] == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "sheetType");
                    return response;
                }
                string sheetType = data["sheetType"].ToObject<string>();

                string gridPattern = string.Empty;


                // For "RptStockQueryBarcode", and whenever gridPattern is absent, the pattern
                // stays empty. For the grid flags below, an empty pattern selects the final else
                // branch.
                if (flag.Equals("RptStockQueryBarcode")) {
                    gridPattern = "";
                } else if (data["gridPattern"] == null) {
                    gridPattern = "";
                } else {
                    gridPattern = data["gridPattern"].ToObject<string>();
                }

                YunReportFile reportFile;
                // Same "YunReport" mapping as in SaveGridConfig, so defaults are restored under
                // the report file's base name rather than the literal flag.
                if (flag == "YunReport") {
                    reportFile = YunReportUtils.GetReportFileInfo(data["sheetType"].ToString(), YunReportFileType.RawSql);
                    flag = reportFile.LocalFileBaseName;
                }


                // The restored defaults are returned for the (possibly remapped) flag and this
                // operator. The grid branches below iterate the list directly, so a null result
                // for those flags throws and is reported through the catch.
                List<GridColumnDTO> columns = _gridAS.RecoverDefaultColumnsSetting(flag, sheetType, CurrentOperId);

                // Only these flags are reshaped by pattern. This list has no "IOGrid", which
                // LoadGridColumns does include.
                if (flag == "SOGrid" ||
    flag == "SSGrid" ||
    flag == "PIGrid" ||
    flag == "POGrid" ||
    flag == "ROGrid" ||
    flag == "RIGrid" ||
    flag == "DIGrid" ||
    flag == "DOGrid" ||
    flag == "DYGrid" ||
    flag == "APGrid" ||
    flag == "RTGrid"
    ) {
                    // Multiple pattern: prices become editable, with the editor chosen by flag.
                    // real_qty always gets the standard quantity editor. size, colour and barcode
                    // columns are removed. Example for "PIGrid" with [item_no, color_name,
                    // size_name, price, real_qty]: the result is [item_no, price(editable,
                    // edInPriceNumber), real_qty(edRealQtyNumberForStandard)].
                    if (gridPattern == GridPattern.Multiple.ToString()) {
                        List<GridColumnDTO> columns2 = new List<GridColumnDTO>();
                        foreach (GridColumnDTO column in columns) {
                            if (column.field == "valid_price") {
                                if (flag == "SOGrid" ||
                                       flag == "SSGrid" ||
                                       flag == "RIGrid"
                                   ) {
                                    column.editable = true;
                                    column.editor = "edValPriceNumber";
                                }
                            }
                            if (column.field == "price") {
                                if (flag == "PIGrid" ||
                                    flag == "POGrid" ||
                                    flag == "ROGrid" ||
                                    flag == "DIGrid" ||
                                    flag == "DOGrid" ||
                                    flag == "DYGrid" ||
                                    flag == "APGrid" ||
                                    flag == "RTGrid"
                                ) {
                                    column.editable = true;
                                    column.editor = "edInPriceNumber";
                                }
                            }
                            if (column.field == "real_qty") {
                                column.editor = "edRealQtyNumberForStandard";
                            }

                            if (column.field != "size_name" &&
                                column.field != "color_name" &&
                                column.field != "item_barcode"
                            ) {
                                // Columns are filtered into a new list, so the removed entries
                                // stay in the original list, which is not returned.
                                columns2.Add(column);
                            }
                        }
                        if (null != columns2 && columns2.Count > 0) {
                            response.columns.AddRange(columns2);
                        }
                    }
                    else if (gridPattern == GridPattern.Horizontally.ToString()) {
                        foreach (GridColumnDTO column in columns) {
                            if (column.field == "size_name") {
                                column.width = 228;
                                column.formatter = "horiSheetSize";
                                column.editor = "edHoriSizeCtrl";
                                column.editable = true;
                                // The field is renamed last, after its display settings are
                                // changed; the num1 check below compares against the new name.
                                column.field = "size_group";
                            }
                            // For "SSGrid", "SOGrid" and "RIGrid", num1 is made read-only, its
                            // formatter is cleared, and its editor is set to edNum1Number. Other
                            // flags leave num1 untouched.
                            if (column.field == "num1") {
                                if (flag == "SSGrid" ||
                                    flag == "SOGrid" ||
                                    flag == "RIGrid"




                                    ) {
                                    column.editable = false;
                                    column.formatter = "";
                                    column.editor = "edNum1Number";

                                }
                            }
                        }
                        if (null != columns && columns.Count > 0) {
                            response.columns.AddRange(columns);
                        }
                    }
                    else {
                        // Any other pattern value, including empty, applies only the num1
                        // adjustment and keeps every column.
                        foreach (GridColumnDTO column in columns) {
                            if (column.field == "num1") {
                                if (flag == "SSGrid" ||
                                    flag == "SOGrid" ||
                                    flag == "RIGrid"




                                    ) {
                                    column.editable = false;
                                    column.formatter = "";
                                    column.editor = "edNum1Number";
                                }
                            }
                        }
                        if (null != columns && columns.Count > 0) {
                            response.columns.AddRange(columns);
                        }
                    }
                }
                else {
                    // Flags outside the grid list return the defaults unchanged, and a null or
                    // empty result yields an empty column list.
                    if (null != columns && columns.Count > 0) {
                        response.columns.AddRange(columns);
                    }
                }
                return response;
            }
            catch (Exception ex) {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Returns the default columns for a grid for the current operator without any pattern
        /// reshaping. sheetType is optional (null when absent), and gridPattern defaults to empty.
        /// </summary>
        [HttpPost()]
        public LoadGridColumnsResponseDTO LoadDefaultGridColumns([FromBody] JObject data) {
            LoadGridColumnsResponseDTO response = new LoadGridColumnsResponseDTO();
            try {
                if (data == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["flag"] == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "flag");
                    return response;
                }
                string flag = data["flag"].ToObject<string>();
                // A missing sheetType is passed on as null rather than rejected, leaving the
                // choice of defaults to the service.
                string sheetType = null == data["sheetType"] ? null : data["sheetType"].ToObject<string>();

                string gridPattern = null == data["gridPattern"] ? string.Empty : data["gridPattern"].ToObject<string>();

                List<GridColumnDTO> columns = null;

                // The operator id is passed here, unlike LoadAllDefaultGridColumns. A null or
                // empty result returns success with no columns.
                columns = _gridAS.LoadDefaultGridColumns(flag, sheetType, CurrentOperId, gridPattern);
                if (null != columns && columns.Count > 0) {
                    response.columns.AddRange(columns);
                }
                return response;
            }
            catch (Exception ex) {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Same inputs as LoadDefaultGridColumns, but the service call takes no operator id and the
        /// result is likewise returned unreshaped.
        /// </summary>
        [HttpPost()]
        public LoadGridColumnsResponseDTO LoadAllDefaultGridColumns([FromBody] JObject data) {
            LoadGridColumnsResponseDTO response = new LoadGridColumnsResponseDTO();
            try {
                if (data == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["flag"] == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "flag");
                    return response;
                }
                string flag = data["flag"].ToObject<string>();
                string sheetType = null == data["sheetType"] ? null : data["sheetType"].ToObject<string>();

                string gridPattern = null == data["gridPattern"] ? string.Empty : data["gridPattern"].ToObject<string>();

                List<GridColumnDTO> columns = null;

                columns = _gridAS.LoadAllDefaultGridColumns(flag, sheetType, gridPattern);
                if (null != columns && columns.Count > 0) {
                    response.columns.AddRange(columns);
                }
                return response;
            }
            catch (Exception ex) {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Loads the columns an operator sees for a grid, adjusts titles and editors by flag and
        /// pattern, then stores the requested pattern. It is the only endpoint here that writes
        /// during a load.
        /// </summary>
        [HttpPost()]
        public LoadGridColumnsResponseDTO LoadGridColumns([FromBody] JObject data) {
            LoadGridColumnsResponseDTO response = new LoadGridColumnsResponseDTO();
            try {
                if (data == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["flag"] == null) {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "flag");
                    return response;
                }
                string flag = data["flag"].ToObject<string>();
                string sheetType = null == data["sheetType"] ? null : data["sheetType"].ToObject<string>();

                // An explicit JSON null for gridPattern is coalesced to empty, so the Trim calls
                // further down never see null.
                string gridPattern = null == data["gridPattern"] ? string.Empty : (data["gridPattern"].ToObject<string>() ?? string.Empty);

                List<GridColumnDTO> columns = null;
                // With a sheetType, the four-argument overload is used, which also receives the
                // pattern; without one, only the flag and operator are sent.
                if (!string.IsNullOrEmpty(sheetType)) {
                    columns = _gridAS.LoadGridColumns(flag, sheetType, CurrentOperId, gridPattern);
                } else {
                    columns = _gridAS.LoadGridColumns(flag, CurrentOperId);
                }
                //葡萄酒日结分析表(按款)特殊处理款号1与款号2的名称
                if (flag == "RptDaysumAnalysisGroupByItem") {
                    // Both values come from GetSystemValByVarId with "" as the second argument. If
                    // either is non-empty, it overrides the matching column title.
                    var appService = new GridCommonAppService();
                    string val1 = appService.GetSystemValByVarId("item_pro_code1", "");
                    string val2 = appService.GetSystemValByVarId("item_pro_code2", "");

                    if (!string.IsNullOrEmpty(val1) || !string.IsNullOrEmpty(val2)) {
                        foreach (var item in columns) {
                            // The title is the value with its first two characters removed. For
                            // example, "abStyle" gives "Style"; values of two characters or fewer
                            // leave the title unchanged. The loop assumes columns is not null,
                            // since a null list would throw and be caught.
                            if (item.field == "pro_code1" && !string.IsNullOrEmpty(val1) && val1.Length > 2) {
                                item.title = val1.Substring(2);
                            }
                            if (item.field == "pro_code2" && !string.IsNullOrEmpty(val2) && val2.Length > 2) {
                                item.title = val2.Substring(2);
                            }
                        }
                    }
                }

                // Same grid list as in RecoverDefaultColumnsSetting, plus "IOGrid". "IOGrid"
                // matches neither price list below, so for it only column removal and the num1
                // rule are considered, and its flag is in neither num1 list.
                if (flag == "SOGrid" ||
    flag == "SSGrid" ||
    flag == "PIGrid" ||
    flag == "POGrid" ||
    flag == "IOGrid" ||
    flag == "ROGrid" ||
    flag == "RIGrid" ||
    flag == "DIGrid" ||
    flag == "DOGrid" ||
    flag == "DYGrid" ||
    flag == "APGrid" ||
    flag == "RTGrid"
    ) {
                    // The Multiple branch here removes only size_name and color_name (item_barcode
                    // is kept) and does not change the real_qty editor, unlike
                    // RecoverDefaultColumnsSetting.
                    if (gridPattern == GridPattern.Multiple.ToString()) {
                        List<GridColumnDTO> columns2 = new List<GridColumnDTO>();
                        foreach (GridColumnDTO column in columns) {
                            if (column.field == "valid_price") {
                                if (flag == "SOGrid" ||
                                       flag == "SSGrid" ||
                                       flag == "RIGrid"
                                   ) {
                                    column.editable = true;
                                    column.editor = "edValPriceNumber";
                                }
                            }
                            if (column.field == "price") {
                                if (flag == "PIGrid" ||
                                    flag == "POGrid" ||
                                    flag == "ROGrid" ||
                                    flag == "DIGrid" ||
                                    flag == "DOGrid" ||
                                    flag == "DYGrid" ||
                                    flag == "APGrid" ||
                                    flag == "RTGrid"
                                ) {
                                    column.editable = true;
                                    column.editor = "edInPriceNumber";
                                }
                            }

                            if (column.field != "size_name" &&
                                column.field != "color_name") {
                                columns2.Add(column);
                            }
                        }
                        if (null != columns2 && columns2.Count > 0) {
                            response.columns.AddRange(columns2);
                        }
                    }
                    else if (gridPattern == GridPattern.Horizontally.ToString()) {
                        // Same size-group conversion as in RecoverDefaultColumnsSetting. The num1
                        // rule here does not clear the formatter, so any configured formatter
                        // stays on the read-only column.
                        foreach (GridColumnDTO column in columns) {
                            if (column.field == "size_name") {
                                column.width = 228;
                                column.formatter = "horiSheetSize";
                                column.editor = "edHoriSizeCtrl";
                                column.editable = true;
                                column.field = "size_group";
                            }
                            if (column.field == "num1") {
                                if (flag == "SSGrid" ||
                                    flag == "SOGrid" ||
                                    flag == "RIGrid"




                                    ) {
                                    column.editable = false;
                                    column.editor = "edNum1Number";
                                }
                            }
                        }
                        if (null != columns && columns.Count > 0) {
                            response.columns.AddRange(columns);
                        }
                    }
                    else {
                        // Patterns other than Multiple and Horizontally keep every column and
                        // apply only the num1 rule.
                        foreach (GridColumnDTO column in columns) {
                            if (column.field == "num1") {
                                if (flag == "SSGrid" ||
                                    flag == "SOGrid" ||
                                    flag == "RIGrid"




                                    ) {
                                    column.editable = false;
                                    column.editor = "edNum1Number";
                                }
                            }
                        }
                        if (null != columns && columns.Count > 0) {
                            response.columns.AddRange(columns);
                        }
                    }
                }
                else {
                    // Non-grid flags, including report flags such as the one above, are returned
                    // with only the title changes applied.
                    if (null != columns && columns.Count > 0) {
                        response.columns.AddRange(columns);
                    }
                }
                // A non-blank pattern is saved for the trimmed flag and operator after the columns
                // are built. A save failure marks the whole response as failed and prefixes the
                // service message, but the columns already added stay in the response.
                string errMsg2 = string.Empty;
                if (!string.IsNullOrEmpty(gridPattern.Trim()) && !_gridAS.SaveSheetPattern(flag.Trim(), CurrentOperId.Trim(), gridPattern.Trim(), ref errMsg2)) {
                    response.success = false;
                    response.message = "单据模式保存失败：" + errMsg2;
                    return response;
                }
                return response;
            }
            catch (Exception ex) {
                // Reports the innermost message up to two levels down. For example, wrapper →
                // inner → inner2 reports inner2's message; anything deeper is not followed.
                string message = ex.Message;
                if (ex.InnerException != null) {
                    message = ex.InnerException.Message;
                    if (ex.InnerException.InnerException != null) {
                        message = ex.InnerException.InnerException.Message;
                    }
                }
                response.success = false;
                response.message = message;
                return response;
            }
        }

        /// <summary>
        /// GET endpoint that takes gridFlag from the query string and asks the service for the
        /// stored pattern of that flag for the current operator.
        /// </summary>
        [HttpGet()]
        public SaveConfigResponseDTO GetSheetPattern(string gridFlag) {
            SaveConfigResponseDTO response = new SaveConfigResponseDTO();
            try {
                string errMsg = string.Empty;
                // The pattern string is returned in the message field rather than in a dedicated
                // property, and success is set to true whenever the call returns without throwing.
                response.message = _gridAS.GetSheetPattern(gridFlag, CurrentOperId, ref errMsg);
                response.success = true;
                
                return response;
            }
            catch (Exception ex) {

                // Only an exception from the service or operator lookup produces success = false,
                // with the exception's top-level message.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

    }
}
