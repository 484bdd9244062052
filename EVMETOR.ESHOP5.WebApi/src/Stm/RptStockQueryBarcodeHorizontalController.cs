/*
 * Serves a grid report through an RptStockQueryBarcodeHorizontalService, which the constructor
 * hands to BaseGridController and the ReportAS property casts back out. Query and Export both copy
 * the posted JSON into a dictionary with CreateDic, add the current operator, branch, area-login
 * flag, branch trade type and area, and then call the service. Query also builds a one-row footer
 * of column totals from the returned DataTable. GetHorizontalColumns returns the operator's grid
 * column settings. Failures come back as response objects with success set to false rather than as
 * thrown exceptions.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Application.Stm.Interfaces;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Sdm;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Rtm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 条码特征库存表
    /// </summary>
    [EvmetorAuthorize]
    public class RptStockQueryBarcodeHorizontalController : BaseGridController
    {
         /// <summary>
         /// Casts the service held by the base class. The cast only holds because the constructor
         /// below passes exactly this service type, so changing that argument breaks every member
         /// that uses ReportAS.
         /// </summary>
         protected RptStockQueryBarcodeHorizontalService ReportAS
        {
            get { return (RptStockQueryBarcodeHorizontalService)BaseAS; }
        }
         public RptStockQueryBarcodeHorizontalController() : base(new RptStockQueryBarcodeHorizontalService()) { }
        /// <summary>
        /// On success the method returns an anonymous object with rows, total and footer, not a
        /// GridResponseDTO. The GridResponseDTO is returned only on validation failures or
        /// exceptions, so clients must handle both shapes.
        /// </summary>
        [HttpPost]
        public virtual object Query([FromBody]JObject data)
        {
            var ret = new GridResponseDTO<object>();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }
                // Only the presence of rows, page and gridFlag is checked. Their values reach the
                // service unchanged inside the dictionary.
                if (data["rows"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "rows");
                    return ret;
                }
                if (data["page"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "page");
                    return ret;
                }
                if (data["gridFlag"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "gridFlag");
                    return ret;
                }
                // The session values are added after the client properties. If the posted JSON
                // already has a property with one of these names, Dictionary.Add throws, and the
                // catch returns that exception's message.
                var dic = CreateDic(data);
                dic.Add("CurrentOperId", CurrentOperId);
                dic.Add("CurrentBranchNo", CurrentBranchNo);
                dic.Add("IsAreaLogin", IsAreaLogin);
                dic.Add("CurrentBranchTradeType", CurrentBranchTradeType);
                dic.Add("CurrentAreaNo", CurrentAreaNo);
                var tab = ReportAS.Query(dic);
                Dictionary<string, object> dicfooter = new Dictionary<string, object>();
                #region 造合计数据
                // With no rows, dicfooter stays empty, but the response still carries a footer
                // list holding that one empty dictionary.
                if (tab.Rows.Count > 0)
                {
                    // Price-like columns and the row number are never totalled. Summing unit
                    // prices gives no meaningful figure, and rn holds the footer label instead.
                    string[] filterNames = { "price", "saleprice", "rn", "baseprice" };
                    System.Linq.Enumerable.ToList(tab.Columns.OfType<DataColumn>())
                        .ForEach(col =>
                        {
                            if (!filterNames.Contains(col.ColumnName))
                            {
                                // Only Int32 and decimal columns are totalled. Columns of other
                                // numeric types, such as long or double, fall through and get an
                                // empty string.
                                if (col.DataType == typeof(decimal) || col.DataType == typeof(int))
                                {
                                    // The brackets let DataTable expression syntax accept column
                                    // names that contain spaces or other special characters. The
                                    // empty filter passed to Compute sums over every row.
                                    string sumSql = string.Format("SUM([{0}])", col.ColumnName);
                                    var sumValue = tab.Compute(sumSql, "");
                                    dicfooter.Add(col.ColumnName, sumValue);
                                    return;
                                }
                            }
                            // For example, with columns rn, item_no (string), qty (int) and price
                            // (decimal), and qty values 3 and 5, the footer becomes rn "合计",
                            // item_no "", qty 8, price null.
                            dicfooter.Add(col.ColumnName, col.ColumnName == "rn" ? "合计" : (filterNames.Contains(col.ColumnName) ? null : ""));
                        });
                }
                #endregion
                // total is the number of rows in the returned table, so it equals whatever the
                // service returned for this request.
                return new { rows = tab, total = tab.Rows.Count, footer = new List<Dictionary<string, object>> { dicfooter } };
            }
            catch (Exception e)
            {
                // Any exception, including one from the service, is reported through the message
                // field with success false.
                ret.success = false;
                ret.message = e.Message;
                return ret;
            }


        }
        /// <summary>
        /// Reads nothing from data and answers every call with data set to true.
        /// </summary>
        [HttpPost]
        public virtual QueryOneResponseDTO<bool> CreateReportSum([FromBody]JObject data)
        {
            QueryOneResponseDTO<bool> ret = new QueryOneResponseDTO<bool>();
            try {
                ret.data = true;
                return ret;
            }
            catch (Exception e) {
                ret.success = false;
                ret.message = e.Message.Contains("转换") ? "请输入正确的数据格式！" : e.Message;
                return ret;
            }

        }
        /// <summary>
        /// Copies each top-level property of the JSON object by name. A null object yields an empty
        /// dictionary, and JObject keeps property names unique, so Add cannot collide at this step.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> dic = new Dictionary<string, JToken>();
            if (data == null)
            {
                return dic;
            }
            foreach (JProperty item in data.Properties())
            {
                dic.Add(item.Name, item.Value);
            }
            return dic;
        }
        #region 查询导出功能
        /// <summary>
        /// Export checks data and gridFlag but not rows or page, and passes the same enriched
        /// dictionary as Query does.
        /// </summary>
        [HttpPost]
        public virtual ExportResponseDTO Export([FromBody]JObject data)
        {
            ExportResponseDTO ret = new ExportResponseDTO();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }
                if (data["gridFlag"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "gridFlag");
                    return ret;
                }
                string filePath = string.Empty;
                string message = string.Empty;
                Dictionary<string, JToken> dic = CreateDic(data);
                dic.Add("CurrentOperId", CurrentOperId);
                dic.Add("CurrentBranchNo", CurrentBranchNo);
                dic.Add("IsAreaLogin", IsAreaLogin);
                dic.Add("CurrentBranchTradeType", CurrentBranchTradeType);
                dic.Add("CurrentAreaNo", CurrentAreaNo);
                // The service reports success through its return value and supplies the file path
                // and error text through out parameters. On failure the path sent to the client is
                // forced to empty.
                var result = ReportAS.Export(dic, out filePath, out message);
                if (!result)
                {
                    ret.success = false;
                    ret.filePath = string.Empty;
                    ret.message = message;
                    return ret;
                }
                ret.filePath = filePath;
                return ret;
            }
            catch (Exception e)
            {
                ret.success = false;
                ret.message = e.Message;
                return ret;
            }
        }
        #endregion
        /// <summary>
        /// Having no HttpPost attribute and a name starting with Get, this action is matched to GET
        /// requests by Web API's naming convention. It returns the current operator's column
        /// settings from the service.
        /// </summary>
        public List<t_sys_grid_column_setting[]> GetHorizontalColumns()
        {
            var columns = ReportAS.GetColumns(CurrentOperId);
            return columns;
        }
    }
}
