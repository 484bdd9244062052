/*
 * Turns a posted JSON query into a report grid with a totals footer, and into an export file.
 * Query and Export copy the body's top-level properties into a dictionary with CreateDic and
 * append the current operator, branch and area values. They hand that dictionary to the app
 * service exposed as ReportAS. Query then builds one footer row from the returned DataTable:
 * numeric columns are summed, the two halves of "x/y" text in bc_ columns are added up, and
 * profitrate is derived as profitamt over sumamt. Failures come back as an object with success
 * false and a message.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptCustStockSaleItemSummaryController : BaseGridController
    {
        /// <summary>
        /// Typed view of BaseAS; the cast holds because the constructor passes this exact service
        /// type to the base class.
        /// </summary>
        protected RptCustStockSaleItemSummaryAppService ReportAS
        {
            get { return (RptCustStockSaleItemSummaryAppService)BaseAS; }
        }

        public RptCustStockSaleItemSummaryController()
            : base(new RptCustStockSaleItemSummaryAppService())
        {
        }

        /// <summary>
        /// Reports data = true without reading the posted body.
        /// </summary>
        [HttpPost]
        public virtual QueryOneResponseDTO<bool> CreateReportSum([FromBody] JObject data)
        {
            return new QueryOneResponseDTO<bool>
            {
                data = true
            };
        }

        /// <summary>
        /// On success it returns an anonymous object (rows, total, footer); on a validation failure
        /// or an exception it returns a GridResponseDTO instead, so callers must check the shape.
        /// </summary>
        [HttpPost]
        public virtual object Query([FromBody] JObject data)
        {
            GridResponseDTO<object> ret = new GridResponseDTO<object>();

            try
            {
                // The body must carry rows, page and gridFlag; each missing key returns
                // immediately with a message naming that key.
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");

                    return ret;
                }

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

                Dictionary<string, JToken> dataDic = CreateDic(data);
                // Dictionary.Add throws if the posted body already used one of these keys; the
                // catch below turns that into an error message.
                dataDic.Add("CurrentOperId", CurrentOperId);
                dataDic.Add("CurrentBranchNo", CurrentBranchNo);
                dataDic.Add("CurrentBranchTradeType", CurrentBranchTradeType);
                dataDic.Add("IsAreaLogin", IsAreaLogin);
                dataDic.Add("CurrentAreaNo", CurrentAreaNo);

                DataTable tab = ReportAS.Query(dataDic, false);
                Dictionary<string, object> result = new Dictionary<string, object>();
                // With no rows the footer stays an empty dictionary, but it is still sent as a
                // one-element list.
                if (tab.Rows.Count > 0)
                {
                    var drs = tab.Select();
                    // Columns named here are never summed, even when numeric, and fall through to
                    // the bc_ check and the blank or label branch.
                    string[] filterNames = new string[] { "price", "saleprice", "rn" };
                    tab.Columns.OfType<DataColumn>().ToList().ForEach(col =>
                    {
                        if (!filterNames.Contains(col.ColumnName))
                        {
                            if (col.DataType == typeof(decimal) || col.DataType == typeof(int))
                            {
                                // SUM over the whole table with an empty filter; if every value in
                                // the column is null, Compute yields DBNull.
                                var exp = string.Format("SUM({0})", col.ColumnName);
                                var val = tab.Compute(exp, "");
                                result.Add(col.ColumnName, val);
                                return;
                            }
                        }
                        // Text cells of the form "in/out" are totalled part by part, so rows "3/5"
                        // and "2/4" give 5 and 9. Cells that are empty or lack a slash are
                        // skipped. Any other column gets a blank, except rn, which holds the "合计"
                        // (total) label.
                        if (col.ColumnName.Contains("bc_"))
                        {
                            decimal totalInNum = 0.00m;
                            decimal totalOutNum = 0.00m;
                            //分母分子相加给出合计
                            foreach (var dr in drs)
                            {
                                var val = Converter.Get<string>(dr[col.ColumnName]);
                                if (!string.IsNullOrEmpty(val))
                                {
                                    if (val.Contains("/"))
                                    {
                                        totalInNum = totalInNum + Converter.Get<decimal>(val.Split('/')[0]);
                                        totalOutNum = totalOutNum + Converter.Get<decimal>(val.Split('/')[1]);
                                    }
                                }
                            }
                            // The totals start at 0.00m, so the joined text shows at least two
                            // decimal places, for example "5.00/9.00".
                            var str = totalInNum.ToString() + "/" + totalOutNum.ToString();
                            result.Add(col.ColumnName, str);
                        }
                        else
                            result.Add(col.ColumnName, col.ColumnName == "rn" ? "合计" : "");
                    });//构造集合
                    // Clears any price entry so that the footer shows no price total.
                    result["price"] = null;
                    decimal profitrate = 0;
                    // Needs a sumamt column whenever rows exist, because the dictionary indexer
                    // throws otherwise. For example, sumamt 200 and profitamt 50 give profitrate
                    // 0.25, while sumamt 0 or below leaves it at 0 and avoids dividing by zero.
                    decimal sumamt = Converter.Get<decimal>(result["sumamt"], 0);
                    if (sumamt > 0)
                    {
                        decimal profitamt = Converter.Get<decimal>(result["profitamt"], 0);
                        profitrate = profitamt / sumamt;
                    }
                    result["profitrate"] = profitrate;
                }
                var res = new
                {
                    rows = tab,
                    total = tab.Rows.Count,
                    footer = new List<Dictionary<string, object>>() { result }
                };

                return res;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;

                return ret;
            }
        }

        /// <summary>
        /// Only data and gridFlag are required here; paging keys are not checked.
        /// </summary>
        [HttpPost]
        public virtual ExportResponseDTO Export([FromBody] JObject data)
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
                string errMsg = "";
                string fileName = string.Empty;

                Dictionary<string, JToken> dataDic = CreateDic(data);
                dataDic.Add("CurrentOperId", CurrentOperId);
                dataDic.Add("CurrentBranchNo", CurrentBranchNo);
                dataDic.Add("CurrentBranchTradeType", CurrentBranchTradeType);
                dataDic.Add("IsAreaLogin", IsAreaLogin);
                dataDic.Add("CurrentAreaNo", CurrentAreaNo);

                // The service reports the file name and any error text through the ref arguments.
                var bo = ReportAS.Export(dataDic, ref fileName, ref errMsg);

                // A false result clears filePath and passes on the service's own error text.
                if (bo == false)
                {
                    ret.success = false;
                    ret.filePath = string.Empty;
                    ret.message = errMsg;

                    return ret;
                }

                ret.filePath = fileName;

                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;

                return ret;
            }
        }

        /// <summary>
        /// Makes a shallow copy of the top-level properties; JObject property names are unique, so
        /// Add cannot collide. A null body gives an empty dictionary.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> dic = new Dictionary<string, JToken>();

            if (data == null)
            {
                return dic;
            }

            foreach (JProperty p in data.Properties())
            {
                dic.Add(p.Name, p.Value);
            }

            return dic;
        }

        /// <summary>
        /// Returns the grid column settings that the service keeps for the current operator.
        /// </summary>
        public List<t_sys_grid_column_setting[]> GetHorizontalColumns()
        {
            return ReportAS.GetHorizontalColumns(CurrentOperId);
        }
    }
}
