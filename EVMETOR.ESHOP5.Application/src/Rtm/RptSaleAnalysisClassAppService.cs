/*
 * Supplies the pieces of a grouped sales-analysis report to the BaseGroupReportAppService
 * overrides: an aggregate SELECT list, one SUM expression per summable column, branch class and
 * branch as grouping fields, and a default sort. Query runs the base query first, then removes
 * subtotal rows from the returned list unless the caller asked to keep them.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleAnalysisClassAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        protected override string GetSumSqlString()
        {
            // Each ratio is computed from group totals rather than summed, and both guard a zero
            // denominator by returning 0; for example profit_amt 20, sale_amt 120 and ret_amt 20
            // give profit_rate 20 / (120 - 20) = 0.2.
            string sql = "SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,sum(amt) as amt,\r\n" +
                "(CASE SUM(amt) WHEN 0 THEN 0 ELSE SUM(sale_amt)/SUM(amt) END) AS per,\r\n" +
                "SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,\r\n" +
                "SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,\r\n" +
                "SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,\r\n" +
                "SUM(sum_amt) AS sum_amt,SUM(profit_amt) AS profit_amt,\r\n" +
                "SUM(stock_qty) AS stock_qty, SUM(stock_cost_amt) AS stock_cost_amt,\r\n" +
                "CASE WHEN SUM(sale_amt - ret_amt) <> 0 THEN SUM(profit_amt) / SUM(sale_amt - ret_amt) ELSE 0 END AS profit_rate";
            return sql;
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys are the same aliases used in the SELECT list; the ratios per and profit_rate
            // are left out because summing ratios is meaningless, and Add throws if a key is
            // repeated.
            Dictionary<string, SumExpression> sumDictionary = new Dictionary<string, SumExpression>();
            sumDictionary.Add("sale_qty", new SumExpression("SUM(sale_qty)"));
            sumDictionary.Add("sale_amt", new SumExpression("SUM(sale_amt)"));
            sumDictionary.Add("ret_qty", new SumExpression("SUM(ret_qty)"));
            sumDictionary.Add("ret_amt", new SumExpression("SUM(ret_amt)"));
            sumDictionary.Add("giv_qty", new SumExpression("SUM(giv_qty)"));
            sumDictionary.Add("giv_amt", new SumExpression("SUM(giv_amt)"));
            sumDictionary.Add("pre_amt", new SumExpression("SUM(pre_amt)"));
            sumDictionary.Add("sum_qty", new SumExpression("SUM(sum_qty)"));
            sumDictionary.Add("sum_amt", new SumExpression("SUM(sum_amt)"));
            sumDictionary.Add("amt", new SumExpression("SUM(amt)"));
            sumDictionary.Add("profit_amt", new SumExpression("SUM(profit_amt)"));
            sumDictionary.Add("stock_qty", new SumExpression("SUM(stock_qty)"));
            sumDictionary.Add("stock_cost_amt", new SumExpression("SUM(stock_cost_amt)"));
            return sumDictionary;
        }

        protected override List<string> GetGroupByFields()
        {
            // Groups by branch class first, then by branch inside it.
            return new List<string>() { "branch_clsno", "branch_no" };
        }

        protected override List<string> GetOrderByFields()
        {
            // An empty list, so no explicit order fields are added here.
            List<string> list = new List<string>() { };
            return list;
        }

        protected override String GetDefaultSort()
        {
            // Besides the two grouping fields, the default sort also orders by item class.
            return "branch_clsno,branch_no,item_clsno";
        }

        public override List<RptSaleAnalysisClassDTO> Query(
            Dictionary<int, object> mapping, int? pageIndex, int? pageSize, String sort, bool asc,
            Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            //是否返回小计
            List<RptSaleAnalysisClassDTO> list = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // hasSum defaults to true when the key is missing or its value is null, and is true
            // only for the exact string "1"; for example "0" or "true" both turn subtotals off.
            bool hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? (conditions["hasSum"].ToObject<string>() == "1" ? true : false) : true;
            if (!hasSum)
            {
                // Subtotal rows are recognised only by the marker text "小计" inside branch_no or
                // branch_clsno, and RemoveAll changes the list in place before it is returned.
                list.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                list.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }
            return list;
        }

    }
}
