/*
 * Serves a report grid, its export and a system setting through RptCustStockSaleSummaryAppService.
 * Query and Export build the service's parameter dictionary from the posted body plus the current
 * operator, branch and area values. Query then builds a one-row footer from the returned
 * DataTable: numeric columns are summed, "x/y" text in bc_ columns is totalled part by part, and
 * profitrate is taken as profitamt over sumamt. BuildSystemSetting passes the service's
 * QueryDayRange to the client settings. Errors come back as response objects with success false
 * and a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Rtm;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Data;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptCustStockSaleSummaryController : BaseGridController
    {
        /// <summary>
        /// Typed view of BaseAS; the cast is valid because the constructor supplies this service
        /// type.
        /// </summary>
        protected RptCustStockSaleSummaryAppService ReportAS
        {
            get { return (RptCustStockSaleSummaryAppService)BaseAS; }
        }

        public RptCustStockSaleSummaryController()
            : base(new RptCustStockSaleSummaryAppService())
        {
        }

        /// <summary>
        /// Replaces the base setting builder instead of extending it, so the only key added here is
        /// queryDayRange.
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            setting.Add(new JProperty("queryDayRange", ReportAS.QueryDayRange));
        }

        /// <summary>
        /// The try body only sets data to true. In the catch, messages containing "转换" (conversion)
        /// are replaced by a prompt asking for correctly formatted data.
        /// </summary>
        [HttpPost]
        public virtual QueryOneResponseDTO<bool> CreateReportSum([FromBody] JObject data)
        {
            QueryOneResponseDTO<bool> ret = new QueryOneResponseDTO<bool>();

            try
            {
                ret.data = true;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message.Contains("转换") ? "请输入正确的数据格式！" : ex.Message;
                return ret;
            }
        }

        /// <summary>
        /// Returns an anonymous rows/total/footer object on success, but a GridResponseDTO on a
        /// failed check or an exception, so the client must handle both shapes.
        /// </summary>
        [HttpPost]
        public virtual object Query([FromBody] JObject data)
        {
            GridResponseDTO<object> ret = new GridResponseDTO<object>();

            try
            {
                // rows, page and gridFlag are all required; the first one missing ends the call
                // with a message naming it.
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
                // Add throws if the client already sent one of these keys; the catch returns that
                // exception's message.
                dataDic.Add("CurrentOperId", CurrentOperId);
                dataDic.Add("CurrentBranchNo", CurrentBranchNo);
                dataDic.Add("CurrentBranchTradeType", CurrentBranchTradeType);
                dataDic.Add("IsAreaLogin", IsAreaLogin);
                dataDic.Add("CurrentAreaNo", CurrentAreaNo);

                DataTable tab = ReportAS.Query(dataDic, false);
                Dictionary<string, object> result = new Dictionary<string, object>();
                // An empty table still yields a footer list that holds one empty dictionary.
                if (tab.Rows.Count > 0)
                {
                    var drs = tab.Select();
                    // These names are excluded from summing even when numeric; they drop through
                    // to the bc_ test and then the blank or "合计" (total) branch.
                    string[] filterNames = new string[] { "price", "saleprice", "rn" };
                    tab.Columns.OfType<DataColumn>().ToList().ForEach(col =>
                    {
                        if (!filterNames.Contains(col.ColumnName))
                        {
                            if (col.DataType == typeof(decimal) || col.DataType == typeof(int))
                            {
                                var exp = string.Format("SUM({0})", col.ColumnName);
                                // Compute runs across all rows, since the filter is empty; an
                                // all-null column sums to DBNull.
                                var val = tab.Compute(exp, "");
                                result.Add(col.ColumnName, val);
                                return;
                            }
                        }
                        // For "in/out" text the two parts are summed separately, so "3/5" and
                        // "2/4" become 5 and 9. Null, empty or slash-free cells are ignored, and
                        // only the first two parts of a value are used.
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
                            // Both totals start at 0.00m, so the text keeps at least two decimals,
                            // for example "5.00/9.00".
                            var str = totalInNum.ToString() + "/" + totalOutNum.ToString();
                            result.Add(col.ColumnName, str);
                        }
                        else
                            result.Add(col.ColumnName, col.ColumnName == "rn" ? "合计" : "");
                    });//构造集合
                    // The footer entry for price is forced to null.
                    result["price"] = null;
                    decimal profitrate = 0;
                    // The sumamt key must exist once rows are present, or the indexer throws. For
                    // example, profitamt 30 over sumamt 120 gives 0.25, and a sumamt of zero or
                    // below keeps the rate at 0.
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
        /// Requires data and gridFlag but not the paging keys that Query checks.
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

                // The file name and error text come back through the ref parameters.
                var bo = ReportAS.Export(dataDic, ref fileName, ref errMsg);

                // On a false result the path is cleared and the service's error text is returned.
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
        /// Copies each top-level property into a new dictionary; JObject names are unique, so no
        /// key repeats, and a null body yields an empty dictionary.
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
        /// Fetches the current operator's grid column settings from the service.
        /// </summary>
        public List<t_sys_grid_column_setting[]> GetHorizontalColumns()
        {
            return ReportAS.GetHorizontalColumns(CurrentOperId);
        }
    }
}
