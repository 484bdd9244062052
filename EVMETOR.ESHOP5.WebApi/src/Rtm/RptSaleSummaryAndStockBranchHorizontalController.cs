/*
 * Exposes query, export and column-lookup actions for a report backed by
 * RptSaleSummaryAndStockBranchHorizontalAppService, which the constructor creates and ReportAS
 * reaches. Query and Export check the posted JSON for required keys, copy its properties into a
 * dictionary with CreateDic, add the caller's operator, branch, trade type, area-login flag and
 * area number, and pass that dictionary to the service. Query turns the returned DataTable into a
 * grid payload with one footer row of per-column totals. Export only relays the file path or
 * failure message the service reports.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;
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
    public class RptSaleSummaryAndStockBranchHorizontalController : BaseGridController
    {
        /// <summary>
        /// Casts BaseAS to this report's service type; the constructor passes a new instance of
        /// exactly that type to the base.
        /// </summary>
        protected RptSaleSummaryAndStockBranchHorizontalAppService ReportAS
        {
            get { return (RptSaleSummaryAndStockBranchHorizontalAppService)BaseAS; }
        }

        public RptSaleSummaryAndStockBranchHorizontalController()
            : base(new RptSaleSummaryAndStockBranchHorizontalAppService())
        {
        }

        /// <summary>
        /// Publishes the service's QueryDayRange as queryDayRange; JObject.Add throws if setting
        /// already has a property of that name.
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            setting.Add(new JProperty("queryDayRange", this.ReportAS.QueryDayRange));
        }

        #region CreateReportSum 生成汇总
        /// <summary>
        /// Does no summary work: it sets data to true and returns without reading the body.
        /// </summary>
        [HttpPost]
        public virtual QueryOneResponseDTO<bool> CreateReportSum([FromBody]JObject data)
        {
            var ret = new QueryOneResponseDTO<bool>();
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
        #endregion

        #region Query 查询
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual object Query([FromBody]JObject data)
        {
            GridResponseDTO<object> ret = new GridResponseDTO<object>();
            try
            {
                // Stops at the first missing key, checked in the order data, rows, page, gridFlag;
                // the JObject indexer gives null only for an absent key, so a key sent as JSON
                // null passes.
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
                // Session values are added after the posted properties with Dictionary.Add, so a
                // request that already carries one of these key names throws and ends in the
                // catch.
                var body = CreateDic(data);
                body.Add("currentOperId", this.CurrentOperId);
                body.Add("CurrentBranchNo", this.CurrentBranchNo);
                body.Add("CurrentBranchTradeType", this.CurrentBranchTradeType);
                body.Add("IsAreaLogin", this.IsAreaLogin);
                body.Add("CurrentAreaNo", this.CurrentAreaNo);

                DataTable tab = this.ReportAS.Query(body, false);

                Dictionary<string, object> result = new Dictionary<string, object>();

                if (tab.Rows.Count > 0)
                {
                    #region 计算并赋值
                    // Each column gets one footer entry from the first rule that matches: SUM for
                    // int or decimal columns other than price, saleprice and rn; slash-split
                    // totals for names containing bc_; otherwise an empty string, or the label 合计
                    // for rn. A numeric bc_ column is therefore summed, not split.
                    tab.Columns.OfType<DataColumn>().ToList().ForEach(col =>
                    {
                        string[] filterNames = new string[] { "price", "saleprice", "rn" };
                        if (!filterNames.Contains(col.ColumnName))
                        {
                            if (col.DataType == typeof(decimal) || col.DataType == typeof(int))
                            {
                                string computeFormat = string.Format("SUM({0})", col.ColumnName);
                                result.Add(col.ColumnName, tab.Compute(computeFormat, ""));
                                return;
                            }
                        }

                        // bc_ cells hold two numbers joined by a slash, and the two sides are
                        // totalled separately: cells 3/1 and 2/4 give 5.00/5.00. The two decimals
                        // come from the 0.00m start values, since decimal addition keeps the
                        // larger scale.
                        if (col.ColumnName.Contains("bc_"))
                        {
                            var drs = tab.Select();
                            decimal totalInNum = 0.00m;
                            decimal totalOutNum = 0.00m;
                            foreach (var dr in drs)
                            {
                                var val = Converter.Get<string>(dr[col.ColumnName]);
                                // A cell without a slash splits into one element, so index 1
                                // throws and the whole query returns the exception message.
                                totalInNum += Converter.Get<decimal>(val.Split('/')[0], 0);
                                totalOutNum += Converter.Get<decimal>(val.Split('/')[1], 0);
                            }

                            string computeFormat = totalInNum.ToString() + "/" + totalOutNum.ToString();
                            result.Add(col.ColumnName, computeFormat);
                            return;
                        }
                        result.Add(col.ColumnName, col.ColumnName == "rn" ? "合计" : "");
                    });
                    #endregion

                    // Runs after the loop, so it overrides price's entry and adds a null price key
                    // even when the table has no such column.
                    result["price"] = null;
                }

                // On success the payload is an anonymous object, not the DTO: the full table, its
                // row count, and a one-element list holding the footer. With no rows, that footer
                // dictionary is empty.
                return new
                {
                    data = tab,
                    total = tab.Rows.Count,
                    userData = new List<Dictionary<string, object>>() { result }
                };
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }
        #endregion

        #region Export 导出
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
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
                var FilePath = string.Empty;
                var message = string.Empty;
                var body = CreateDic(data);
                body.Add("CurrentOperId", this.CurrentOperId);
                body.Add("CurrentBranchNo", this.CurrentBranchNo);
                body.Add("CurrentBranchTradeType", this.CurrentBranchTradeType);
                body.Add("IsAreaLogin", this.IsAreaLogin);
                body.Add("CurrentAreaNo", this.CurrentAreaNo);
                // The service answers through its bool result and two ref strings: on false its
                // message is returned with an empty filePath, and on true only the path is set.
                var exportSuccess = this.ReportAS.Export(body, ref FilePath, ref message);
                if (!exportSuccess)
                {
                    ret.success = false;
                    ret.filePath = string.Empty;
                    ret.message = message;
                    return ret;
                }

                ret.filePath = FilePath;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }
        #endregion

        #region CreateDic 将传入的data数据解析到字典中
        /// <summary>
        /// Copies each top-level property into a dictionary keyed by name; null input gives an
        /// empty dictionary. A JObject never holds two properties with one name, so Add meets no
        /// duplicate here.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> bodyDic = new Dictionary<string, JToken>();
            if (data == null)
            {
                return bodyDic;
            }

            foreach (var it in data.Properties())
            {
                bodyDic.Add(it.Name, it.Value);
            }

            return bodyDic;
        }
        #endregion

        /// <summary>
        /// 获取普通报表自动生成的列名-供前端跨月查询加载固定列使用
        /// </summary>
        /// <returns></returns>
        public List<t_sys_grid_column_setting[]> GetHorizontalColumns()
        {
            // Takes no request body; only the caller's context goes to the service, whose
            // column-setting arrays are returned as they are.
            var body = new Dictionary<string, JToken>();
            body.Add("CurrentOperId", this.CurrentOperId);
            body.Add("CurrentBranchNo", this.CurrentBranchNo);
            body.Add("CurrentBranchTradeType", this.CurrentBranchTradeType);
            body.Add("IsAreaLogin", this.IsAreaLogin);
            body.Add("CurrentAreaNo", this.CurrentAreaNo);
            return this.ReportAS.GetHorizontalColumns(body);
        }

    }
}
