/*
 * Exposes query, export and column-lookup actions for a report backed by
 * RptSaleSummaryAndStockSizeHorizontalAppService, which is built in the constructor and reached
 * through ReportAS. Query and Export validate required keys, turn the posted JSON into a
 * dictionary with CreateDic, add the caller's operator, branch, trade type, area-login flag and
 * area number, and call the service. Query returns the service's DataTable together with a footer
 * row of per-column totals. Export returns only the service's file path or failure message.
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
    public class RptSaleSummaryAndStockSizeHorizontalController : BaseGridController
    {
        /// <summary>
        /// Valid because the constructor hands the base a new instance of this exact service type.
        /// </summary>
        protected RptSaleSummaryAndStockSizeHorizontalAppService ReportAS
        {
            get { return (RptSaleSummaryAndStockSizeHorizontalAppService)BaseAS; }
        }

        public RptSaleSummaryAndStockSizeHorizontalController()
            : base(new RptSaleSummaryAndStockSizeHorizontalAppService())
        {
        }

        /// <summary>
        /// Copies the service's QueryDayRange into setting as queryDayRange; a property already
        /// named so makes JObject.Add throw.
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            setting.Add(new JProperty("queryDayRange", this.ReportAS.QueryDayRange));
        }

        #region CreateReportSum 生成汇总
        /// <summary>
        /// Returns with data set to true and reads nothing from the body.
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
                // The first absent key among data, rows, page and gridFlag, in that order, ends
                // the request. An explicit JSON null still yields a token, not null, and is
                // accepted.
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
                // These five names are added after the client's properties, so a posted property
                // with the same name makes Add throw into the catch.
                var body = CreateDic(data);
                body.Add("CurrentOperId", this.CurrentOperId);
                body.Add("CurrentBranchNo", this.CurrentBranchNo);
                body.Add("CurrentBranchTradeType", this.CurrentBranchTradeType);
                body.Add("IsAreaLogin", this.IsAreaLogin);
                body.Add("CurrentAreaNo", this.CurrentAreaNo);

                DataTable tab = this.ReportAS.Query(body, false);

                Dictionary<string, object> result = new Dictionary<string, object>();

                if (tab.Rows.Count > 0)
                {
                    #region 计算并赋值
                    // Per column, the first matching rule fills the footer: SUM for int or decimal
                    // columns except price, saleprice and rn, then slash-split totals for names
                    // containing bc_, then an empty string, or 合计 for rn. Numeric bc_ columns are
                    // summed whole.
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

                        // Both halves of each slash-joined cell are summed apart: 1/2 plus 4/0
                        // gives 5.00/2.00. The 0.00m starting totals keep two decimals, since
                        // decimal addition keeps the larger scale.
                        if (col.ColumnName.Contains("bc_"))
                        {
                            var drs = tab.Select();
                            decimal totalInNum = 0.00m;
                            decimal totalOutNum = 0.00m;
                            foreach (var dr in drs)
                            {
                                var val = Converter.Get<string>(dr[col.ColumnName]);
                                totalInNum += Converter.Get<decimal>(val.Split('/')[0], 0);
                                // A cell lacking a slash has no element at index 1, so the query
                                // fails with that exception's message.
                                totalOutNum += Converter.Get<decimal>(val.Split('/')[1], 0);
                            }

                            string computeFormat = totalInNum.ToString() + "/" + totalOutNum.ToString();
                            result.Add(col.ColumnName, computeFormat);
                            return;
                        }
                        result.Add(col.ColumnName, col.ColumnName == "rn" ? "合计" : "");
                    });
                    #endregion

                    // Applied after the loop, so it overwrites price's entry, or adds price as
                    // null when the table lacks that column.
                    result["price"] = null;
                }

                // The success payload is an anonymous object rather than the DTO: table, row
                // count, and a one-element list holding the footer. With no rows, the footer
                // dictionary stays empty.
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
                // The bool result decides the outcome: false returns the service's message with an
                // empty filePath, and true sets only filePath.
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
        /// Maps each top-level property name to its token and returns an empty dictionary for null.
        /// JObject names are unique, so Add cannot collide here.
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
            // Sends only CurrentOperId to the service and returns its column-setting arrays as
            // they are.
            return this.ReportAS.GetHorizontalColumns(this.CurrentOperId);
        }
    }
}
