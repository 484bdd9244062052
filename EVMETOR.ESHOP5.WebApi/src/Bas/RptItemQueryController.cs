/*
 * Exports item report data to a file and returns the file path. Export checks the request, works
 * out the sort direction, gets the report totals, builds the filter dictionary and passes the
 * caller's operator, branch, trade type and area to the service's Export. ExportBarcode uses a
 * fixed column set and a fixed report name instead of client columns. Both methods report any
 * failure in the response's success and message fields rather than throwing.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    /// <summary>
    /// Item report with a custom export and a fixed-layout barcode export.
    /// </summary>
    public class RptItemQueryController : BaseReportController<RptItemQueryDTO>
    {
        /// <summary>
        /// The base class gets one service instance, but both export methods below create their own
        /// separate RptItemQueryAppService.
        /// </summary>
        public RptItemQueryController() : base(new RptItemQueryAppService()) { }
        [HttpPost]
        public override ExportResponseDTO Export([FromBody]JObject data)
        {
            ExportResponseDTO res = new ExportResponseDTO();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                // gridFlag and columns must both be present. If either is missing, the method
                // returns a failure before any totals or export work runs.
                if (data["gridFlag"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "gridFlag");
                    return res;
                }
                if (data["columns"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "columns");
                    return res;
                }
                string filePath = string.Empty;
                string message = string.Empty;
                // Sorting is descending only when a sort field is given and order is exactly
                // "desc"; anything else is ascending.
                string sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                string order = data["order"] != null ? data["order"].ToObject<string>() : null;
                bool isAsc = true;
                // The comparison is case-sensitive, so sort "price" with order "DESC" still sorts
                // ascending.
                if (!string.IsNullOrEmpty(sort) && order == "desc")
                {
                    isAsc = false;
                }

                // The report totals are computed first and handed to the export so the file can
                // carry a summary.
                var Rpt_main_qty = this.GetReportSum(data);

                var whereParam = CreateDic(data);
                // The client's column JSON is turned into ExcelColumn objects. A shape that does
                // not fit throws here, and the catch below turns that into a failure response.
                var columns = data["columns"].ToObject<List<ExcelColumn>>();
                var appSer = new RptItemQueryAppService();
                // On failure the service sets message; on success it sets filePath to the written
                // file.
                if (!appSer.Export(sort, isAsc, Rpt_main_qty, columns, whereParam, this.CurrentOperId, this.CurrentBranchNo, this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo, ref filePath, ref message))
                {
                    // The path is cleared on failure, so a failed response never carries a usable
                    // file path.
                    res.success = false;
                    res.filePath = string.Empty;
                    res.message = message;
                    return res;
                }
                res.filePath = filePath;
                return res;
            }
            catch (Exception ex)
            {
                // Any exception, from the totals, deserialization or the service, becomes a
                // failure carrying the exception text instead of an HTTP error.
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// Unlike Export, this method checks no request keys and passes no sort, totals or caller
        /// branch and area context to the service. Only the filters from the body and the fixed
        /// report name limit the export.
        /// </summary>
        [HttpPost]
        public ExportResponseDTO ExportBarcode([FromBody]JObject data)
        {
            ExportResponseDTO res = new ExportResponseDTO();
            try
            {
                string filePath = string.Empty;
                string message = string.Empty;
                // Each title equals its field name, so the exported headers show the raw field
                // names.
                List<ExcelColumn> columns = new List<ExcelColumn>();
                // Every column shares orderIndex 1, so their order comes from insertion order
                // here.
                columns.Add(new ExcelColumn() { field = "unit_id", orderIndex = 1, title = "unit_id", width = 80, formatter = "", align = "left" });
                columns.Add(new ExcelColumn() { field = "unit_name", orderIndex = 1, title = "unit_name", width = 120, formatter = "", align = "left" });
                columns.Add(new ExcelColumn() { field = "item_no", orderIndex = 1, title = "item_no", width = 80, formatter = "", align = "left" });
                columns.Add(new ExcelColumn() { field = "item_unit", orderIndex = 1, title = "item_unit", width = 120, formatter = "", align = "left" });
                columns.Add(new ExcelColumn() { field = "memo", orderIndex = 1, title = "memo", width = 150, formatter = "", align = "left" });
                var whereParam = CreateDic(data);
                
                var appSer = new RptItemQueryAppService();
                 // Added after CreateDic, so a client-sent "reportName" key would make Add throw.
                 whereParam.Add("reportName", "多规格商品");
                // As in Export, filePath and message are passed by ref. The service fills message
                // on failure and filePath on success.
                if (!appSer.ExportBarcode(columns, whereParam, ref filePath, ref message))
                {
                    res.success = false;
                    res.filePath = string.Empty;
                    res.message = message;
                    return res;
                }
                res.filePath = filePath;
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

    }
}
