using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Sums the sold, returned and gifted columns for the store-class report. Rows are grouped by
    /// store class, then by store.
    /// </summary>
    public class RptSaleAnalysisClassLAppService : BaseGroupReportAppService<RptSaleAnalysisClassLDTO>
    {
        #region 表变量
        /// <summary>
        /// Each alias here matches a key in GetSumDictionary. Keep the two lists in step when a
        /// column is added or removed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }
        /// <summary>
        /// The keys are the same column names that GetSumSqlString aliases. Each one maps to the
        /// same SUM expression.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>
            {
                { "sale_qty", new SumExpression("SUM(sale_qty)") },
                { "sale_amt", new SumExpression("SUM(sale_amt)") },
                { "ret_qty", new SumExpression("SUM(ret_qty)") },
                { "ret_amt", new SumExpression("SUM(ret_amt)") },
                { "giv_qty", new SumExpression("SUM(giv_qty)") },
                { "giv_amt", new SumExpression("SUM(giv_amt)") },
                { "pre_amt", new SumExpression("SUM(pre_amt)") },
                { "sum_qty", new SumExpression("SUM(sum_qty)") },
                { "sum_amt", new SumExpression("SUM(sum_amt)") }
            };
        }
        #endregion 表变量
        #region 表变量配置
        protected override List<string> GetGroupByFields()
        {
            // This order is also the default sort: store class first, then store.
            return new List<string> {  "branch_clsno", "branch_no"};
        }
        protected override List<string> GetOrderByFields()
        {
            return new List<string> { };
        }
        #endregion 表变量配置
        #region SqlParameters
        /// <summary>
        /// A key that is missing, or whose value is blank after trimming, adds no parameter at all.
        /// Text codes get a trailing % for prefix matching, so "001" becomes "001%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            #region 点击查询时,开始日期和结束日期为空时不传参数
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                //开始
                DateTime? resultTime1 = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback is used when the value is not blank but converts to a null
                // DateTime.
                var dt1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (resultTime1 != null)
                {
                    dt1 = resultTime1.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", dt1));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? resultTime = conditions["endDate"].ToObject<DateTime?>();
                var dt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (resultTime != null)
                {
                    // If the end date is today or later and a time was passed in, that time is
                    // used as the end. Otherwise the end is the last second of the chosen day.
                    if (DateTime.Compare(resultTime.Value, DateTime.Now.Date) >= 0 && time != null)//当天结束日期设置为当前时间
                    {
                        dt = time.Value;
                    }
                    else
                    {
                        // For example, 2016-10-12 becomes 2016-10-12 23:59:59.
                        dt = resultTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                parameters.Add(new SqlParameter("@endDate", dt));
            }
            #endregion

            #region 固定参数 20151208
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//门店
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))//商品分类
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))//门店分类
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))//外联选择
                parameters.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
             #endregion
            return parameters;
        }
        #endregion
        #region 报表排序配置
        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }
        #endregion 报表排序配置
        #region Query
        public override List<RptSaleAnalysisClassLDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo,DateTime? time)
        {
            // Subtotal rows are removed only after base.Query has returned. A page can then hold
            // fewer rows than pageSize.
            var list = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo,time);
            //1带小计，0为不带小计
            var hasSum = (object)conditions["hasSum"] == null || conditions["hasSum"].ToObject<string>() == "1"; //是否带小计
            if (!hasSum)
            {
                //2.带小计用于区分主次表格
                list.RemoveAll(t => (t.branch_no != null && t.branch_no.Contains("小计")));
                list.RemoveAll(t => (t.branch_clsno != null && t.branch_clsno.Contains("小计")));
            }
            return list;
        }
        #endregion
    }

    public class RptSaleAnalysisClassLDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal? sale_qty { get; set; }//销售数量
        public decimal? sale_amt { get; set; }//销售金额
        public decimal? ret_qty { get; set; }//退货数量
        public decimal? ret_amt { get; set; }//退货金额
        public decimal? giv_qty { get; set; }//赠送数量
        public decimal? giv_amt { get; set; }//赠送金额
        public decimal? source_amt { get; set; }//商品原价金额
        public decimal? pre_amt { get; set; }//有权限控制
        public decimal? sum_qty { get; set; }//数量小计
        public decimal? sum_amt { get; set; }//金额小计
        public decimal? not_tax_amt { get; set; }//20161012,不含税金额
        public decimal? tax_amt { get; set; }//20161012,税额
    }

}
