using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售分析汇总表(大分类)
    /// </summary>
    public class RptSaleAnalysisBigClassAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// The totals are the column sums, listed to match the keys in GetSumDictionary.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,
                        sum(not_tax_amt) as not_tax_amt,sum(tax_amt) as tax_amt,sum(chg_amt) as chg_amt,sum(real_amt) as real_amt";
        }
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            Dictionary<string, SumExpression> dict = new Dictionary<string, SumExpression>();
            dict.Add("sale_qty", new SumExpression("SUM(sale_qty)"));
            dict.Add("sale_amt", new SumExpression("SUM(sale_amt)"));
            dict.Add("ret_qty", new SumExpression("SUM(ret_qty)"));

            dict.Add("ret_amt", new SumExpression("SUM(ret_amt)"));
            dict.Add("giv_qty", new SumExpression("SUM(giv_qty)"));
            dict.Add("giv_amt", new SumExpression("SUM(giv_amt)"));

            dict.Add("pre_amt", new SumExpression("SUM(pre_amt)"));
            dict.Add("sum_qty", new SumExpression("SUM(sum_qty)"));
            dict.Add("sum_amt", new SumExpression("SUM(sum_amt)"));

            dict.Add("real_amt", new SumExpression("SUM(real_amt)"));
            dict.Add("not_tax_amt", new SumExpression("SUM(not_tax_amt)"));
            dict.Add("tax_amt", new SumExpression("SUM(tax_amt)"));
            dict.Add("chg_amt", new SumExpression("SUM(chg_amt)"));
            return dict;
        }
        /// <summary>
        /// Rows are grouped by branch class and then by branch, which produces the subtotal rows.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>() {"branch_clsno", "branch_no"};
        }

        /// <summary>
        /// An empty list means no extra ordering fields beyond the default sort.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> list = new List<string>();
            return list;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) //营业日期
            {
                DateTime? bt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (bt.HasValue)
                    beginDt = bt.Value;
                list.Add(new SqlParameter("@beginDate", beginDt));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? et = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (et.HasValue)
                {
                    // An end date from today on uses the caller's time, when one is given. An
                    // earlier date is widened to 23:59:59 of that day.
                    if (DateTime.Compare(et.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endDt = time.Value;
                    else
                        endDt = et.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                list.Add(new SqlParameter("@endDate", endDt));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The organisation type is bound as @trade_type, not under its condition key.
                list.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return list;
        }

        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }

        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var rst = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            // If "hasSum" is missing, subtotals are kept. Any value other than "1" removes them.
            bool hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            if (!hasSum)
            {
                // Subtotal rows are recognised by "小计" in the group column, so a real branch code
                // containing that text would also be removed.
                rst.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                rst.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }
            return rst;
        }
    }
}
