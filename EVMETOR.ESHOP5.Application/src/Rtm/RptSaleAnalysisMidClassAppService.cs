/*
 * Defines the store mid-class sales analysis over
 * BaseGroupReportAppService<RptSaleAnalysisClassDTO>. It supplies the summed column list and its
 * SUM map, an empty ordering list and a default sort on branch_clsno then branch_no. Query wraps
 * the base query: it takes the base rows, then may strip the subtotal rows according to the hasSum
 * condition. The SQL string and the dictionary cover the same thirteen columns and must change
 * together.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售分析表(门店中类)
    /// </summary>
    public partial class RptSaleAnalysisMidClassAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// SELECT-list fragment only; each summed column is aliased to its own name.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumSql = @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,
                    sum(not_tax_amt) as not_tax_amt,sum(tax_amt) as tax_amt,sum(chg_amt) as chg_amt,sum(real_amt) as real_amt";
            return sumSql;
        }

        /// <summary>
        /// Keys mirror the aliases in GetSumSqlString, one SumExpression per measure.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            var sumDictionary = new Dictionary<string, SumExpression>
            {
                { "sale_qty", new SumExpression("SUM(sale_qty)") },
                { "sale_amt", new SumExpression("SUM(sale_amt)") },
                { "ret_qty", new SumExpression("SUM(ret_qty)") },
                { "ret_amt", new SumExpression("SUM(ret_amt)") },
                { "giv_qty", new SumExpression("SUM(giv_qty)") },
                { "giv_amt", new SumExpression("SUM(giv_amt)") },
                { "pre_amt", new SumExpression("SUM(pre_amt)") },
                { "sum_qty", new SumExpression("SUM(sum_qty)") },
                { "sum_amt", new SumExpression("SUM(sum_amt)") },
                { "real_amt", new SumExpression("SUM(real_amt)") },
                { "not_tax_amt", new SumExpression("SUM(not_tax_amt)") },
                { "tax_amt", new SumExpression("SUM(tax_amt)") },
                { "chg_amt", new SumExpression("SUM(chg_amt)") }
            };
            return sumDictionary;
        }

        /// <summary>
        /// Supplies no extra ordering columns.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> lstOrderBy = new List<string>();
            return lstOrderBy;
        }

        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }


        /// <summary>
        /// Runs the base query first, then filters its in-memory list; paging is passed to the base
        /// unchanged, so any removed rows simply shorten the page.
        /// </summary>
        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort,
          bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time = null)
        {
            var r = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // hasSum defaults to true when the key is absent or null; otherwise only the string
            // "1" keeps subtotals, so "0", "true" or blank all hide them.
            var hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;

            if (!hasSum)
            {
                // Subtotal rows are recognised by the 小计 marker in either code column; both passes
                // are needed because the marker may sit in branch_no or in branch_clsno.
                r.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                r.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }
            return r;
        }

    }
}
