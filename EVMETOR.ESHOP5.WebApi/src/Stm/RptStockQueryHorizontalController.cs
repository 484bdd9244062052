/*
 * Serves a grid report through an RptStockQueryHorizontalService, which the constructor gives to
 * BaseGridController and ReportAS casts back out. Query and Export copy the posted JSON into a
 * dictionary with CreateDic, add the current operator, branch, area-login flag, branch trade type
 * and area, and call the service. Query then builds a single footer row of column totals from the
 * returned DataTable. GetHorizontalColumns returns the operator's grid column settings. Errors are
 * turned into response objects with success false rather than rethrown.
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
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Rtm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 库存情况查询
    /// </summary>
    [EvmetorAuthorize]
    public class RptStockQueryHorizontalController : BaseGridController
    {
         /// <summary>
         /// The cast holds only because the constructor passes this exact service type to the base
         /// class. Every member that uses ReportAS depends on that pairing.
         /// </summary>
         protected RptStockQueryHorizontalService ReportAS
        {
            get { return (RptStockQueryHorizontalService)BaseAS; }
        }
         public RptStockQueryHorizontalController() : base(new RptStockQueryHorizontalService()) { }
        /// <summary>
        /// A successful call returns an anonymous object with rows, total and footer. A
        /// GridResponseDTO comes back only on validation failure or an exception, so callers see
        /// two shapes.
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
                // Only the presence of rows, page and gridFlag is checked. Their values go to the
                // service untouched inside the dictionary.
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
                // The session values are added after the client's properties. A posted property
                // with the same name makes Dictionary.Add throw, and the catch returns that
                // message.
                var dic = CreateDic(data);
                dic.Add("CurrentOperId", CurrentOperId);
                dic.Add("CurrentBranchNo", CurrentBranchNo);
                dic.Add("IsAreaLogin", IsAreaLogin);
                dic.Add("CurrentBranchTradeType", CurrentBranchTradeType);
                dic.Add("CurrentAreaNo", CurrentAreaNo);
                var tab = ReportAS.Query(dic);
                Dictionary<string, object> dicfooter = new Dictionary<string, object>();
                #region 造合计数据
                // An empty table leaves dicfooter empty, yet the response still holds a footer
                // list with that one empty dictionary.
                if (tab.Rows.Count > 0)
                {
                    // These columns are excluded from totals. Prices are per-unit values, and rn
                    // carries the footer label.
                    string[] filterNames = { "price", "saleprice", "rn", "baseprice" };
                    System.Linq.Enumerable.ToList(tab.Columns.OfType<DataColumn>())
                        .ForEach(col =>
                        {
                            if (!filterNames.Contains(col.ColumnName))
                            {
                                // Only Int32 and decimal columns are summed. Other types,
                                // including long and double, fall through and get an empty string.
                                if (col.DataType == typeof(decimal) || col.DataType == typeof(int))
                                {
                                    // The column name is inserted into the DataTable expression
                                    // without brackets. The empty filter makes Compute sum over
                                    // all rows.
                                    string sumSql = string.Format("SUM({0})", col.ColumnName);
                                    var sumValue = tab.Compute(sumSql, "");
                                    dicfooter.Add(col.ColumnName, sumValue);
                                    return;
                                }
                            }
                            // For example, columns rn, branch_no (string), stock_qty (decimal) and
                            // saleprice, with stock_qty values 2.5 and 4, give rn "合计", branch_no
                            // "", stock_qty 6.5 and saleprice null.
                            dicfooter.Add(col.ColumnName, col.ColumnName == "rn" ? "合计" : (filterNames.Contains(col.ColumnName) ? null : ""));
                        });
                }
                #endregion
                // total is the row count of the table the service returned for this request.
                return new { rows = tab, total = tab.Rows.Count, footer = new List<Dictionary<string, object>> { dicfooter } };
            }
            catch (Exception e)
            {
                // Any exception raised while querying or totalling is returned as its message with
                // success false.
                ret.success = false;
                ret.message = e.Message;
                return ret;
            }


        }
        /// <summary>
        /// Ignores data and returns data set to true on every call.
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
        /// Copies each top-level JSON property by name. Null input gives an empty dictionary, and
        /// JObject's unique property names keep Add from colliding here.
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
        /// Export requires data and gridFlag but not rows or page, and sends the same enriched
        /// dictionary that Query sends.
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
                // The service signals success through its return value and fills the file path and
                // error text through the ref parameters, which start out empty. On failure the
                // client receives an empty path.
                var result = ReportAS.Export(dic, ref filePath, ref message);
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
        /// With no HttpPost attribute and a name starting with Get, Web API convention maps this
        /// action to GET. It returns the current operator's column settings.
        /// </summary>
        public List<t_sys_grid_column_setting[]> GetHorizontalColumns()
        {
            var columns = ReportAS.GetColumns(CurrentOperId);
            return columns;
        }
    }
}
