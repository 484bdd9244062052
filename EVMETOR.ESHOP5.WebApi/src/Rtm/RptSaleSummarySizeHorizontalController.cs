/*
 * Serves the size-horizontal sales summary grid. Query and Export copy the JSON body into a
 * dictionary, add the caller's operator, branch, trade type and area context, and pass it to
 * RptSaleSummarySizeHorizontalAppService. Query also builds a single totals row for the grid's
 * userData. GetHorizontalColumns returns the column layout for the current operator. Query and
 * Export return failures inside their response objects instead of throwing.
 */
using System;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using System.Collections.Generic;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{    
    ///<summary>
    /// API
    ///</summary>    
    public class RptSaleSummarySizeHorizontalController : BaseGridController
    {
        /// <summary>
        /// Gives a typed view of BaseAS. The cast holds because the constructor passes this service
        /// type.
        /// </summary>
        protected RptSaleSummarySizeHorizontalAppService ReportAS
        {
            get { return (RptSaleSummarySizeHorizontalAppService)BaseAS; }
        }

        public RptSaleSummarySizeHorizontalController()
            : base(new RptSaleSummarySizeHorizontalAppService())
        { }

        /// <summary>
        /// 生成尺码横向销售汇总表
        /// </summary>
        /// <param name="data">json数据，含rows</param>
        /// <returns>生成结果</returns>
        [HttpPost]
        public virtual QueryOneResponseDTO<bool> CreateReportSum([FromBody]JObject data)
        {
            var queryObj = new QueryOneResponseDTO<bool>();

            try
            {
                queryObj.data = true;
                return queryObj;
            }
            catch (Exception ex)
            {
                queryObj.success = false;
                queryObj.message = ex.Message.Contains("转换") ? "请输入正确的数据格式！" : ex.Message;
                return queryObj;
            }
        }

        /// <summary>
        /// 查询尺码横向销售汇总，并计算合计行
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual object Query([FromBody]JObject data)
        {
            var result = new GridResponseDTO<object>();

            try
            {
                // The rows, page and gridFlag keys must be present. Their values are not checked
                // here; they only travel on to the service inside the dictionary.
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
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
                if (data["gridFlag"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "gridFlag");
                    return result;
                }

                var dic = CreateDic(data);
                // Dictionary.Add throws if the body already has a key such as CurrentOperId. The
                // catch then turns that into a failure response.
                dic.Add("CurrentOperId", CurrentOperId);
                dic.Add("CurrentBranchNo", CurrentBranchNo);
                dic.Add("CurrentBranchTradeType", CurrentBranchTradeType);
                dic.Add("IsAreaLogin", IsAreaLogin);
                dic.Add("CurrentAreaNo", CurrentAreaNo);

                var tab = ReportAS.Query(dic);

                // Stays empty when the table has no rows, so userData then holds one empty
                // dictionary.
                var sumDic = new Dictionary<string, object>();

                //计算合计
                if (tab.Rows.Count > 0)
                {
                    // These columns are not summed: rn carries the 合计 label and the two price
                    // columns are left blank.
                    var filterNames = new[] { "price", "saleprice", "rn" };

                    tab.Columns.OfType<DataColumn>().ToList().ForEach(col =>
                    {
                        if (filterNames.Contains(col.ColumnName))
                        {
                            sumDic.Add(col.ColumnName, col.ColumnName == "rn" ? "合计" : "");
                        }
                        else
                        {
                            // Only decimal and int columns are summed. Other types, including long
                            // or double, get an empty string.
                            if (col.DataType == typeof(decimal) || col.DataType == typeof(int))
                            {
                                // Compute aggregates over every row with an empty filter. For
                                // example, a qty column holding 2 and 3 yields 5.
                                var expr = string.Format("SUM({0})", col.ColumnName);
                                var result1 = tab.Compute(expr, "");
                                sumDic.Add(col.ColumnName, result1);
                            }
                            else
                            {
                                sumDic.Add(col.ColumnName, col.ColumnName == "rn" ? "合计" : "");
                            }
                        }
                    });

                    // Replaces the empty string set above, so price serializes as null. The
                    // indexer also adds the key if the table has no price column.
                    sumDic["price"] = null;
                }

                // On success this returns an anonymous object rather than the GridResponseDTO,
                // which is used only for failures. records is the row count of the returned table.
                return new
                {
                    rows = tab,
                    records = tab.Rows.Count,
                    userData = new List<Dictionary<string, object>> { sumDic }
                };
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;

                return result;
            }
        }

        [HttpPost]
        public virtual ExportResponseDTO Export([FromBody]JObject data)
        {
            var result = new ExportResponseDTO();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // Unlike Query, Export requires only gridFlag; rows and page are not checked.
                if (data["gridFlag"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "gridFlag");
                    return result;
                }

                var filePath = string.Empty;
                var errInfo = string.Empty;
                var dic = CreateDic(data);
                dic.Add("CurrentOperId", CurrentOperId);
                dic.Add("CurrentBranchNo", CurrentBranchNo);
                dic.Add("CurrentBranchTradeType", CurrentBranchTradeType);
                dic.Add("IsAreaLogin", IsAreaLogin);
                dic.Add("CurrentAreaNo", CurrentAreaNo);

                // The service fills filePath and errInfo through ref and reports the outcome in
                // its return value.
                var stat = ReportAS.Export(dic, ref filePath, ref errInfo);

                if (!stat)
                {
                    result.success = false;
                    // Ensures that a failed export never returns a path.
                    result.filePath = string.Empty;
                    result.message = errInfo;
                    return result;
                }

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

        /// <summary>
        /// Copies each top-level property into a dictionary keyed by name, and returns an empty
        /// dictionary for a null body. JObject property names are unique, so these Adds do not
        /// collide.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            var dic = new Dictionary<string, JToken>();
            if (data == null)
            {
                return dic;
            }

            foreach (JProperty j in data.Properties())
            {
                dic.Add(j.Name, j.Value);
            }

            return dic;
        }

        /// <summary>
        /// 获得列设置
        /// </summary>
        /// <returns>列设置信息</returns>
        public List<t_sys_grid_column_setting[]> GetHorizontalColumns()
        {
            // Has no verb attribute, so Web API maps it to HTTP GET through its Get name prefix.
            // Returns the column settings for the current operator.
            return ReportAS.GetHorizontalColumns(CurrentOperId);
        }
    }
}
