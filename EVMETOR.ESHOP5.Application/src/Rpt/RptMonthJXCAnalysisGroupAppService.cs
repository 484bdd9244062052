/*
 * Supplies the pieces of a grouped monthly stock-movement report to BaseGroupReportAppService: the
 * row query, its SQL parameters, a default sort, the grouping and ordering fields, and the total
 * expressions for each group and for the whole result. GetSqlString and GetParams both read the
 * same conditions dictionary, and GetParams names each SqlParameter after its key with an @
 * prefix. The grand-total string and the per-group dictionary sum the same 27 columns, so a column
 * added to one of them belongs in the other too. Store and brand access limits come from
 * GrantByBranch and GrantByBrand, separate from the user's own filters.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月进销存分析报表相关后台处理
    /// </summary>
    public class RptMonthJXCAnalysisGroupAppService : BaseGroupReportAppService<RptMonthJXCAnalysisDTO>
    {
        /// <summary>
        /// 行查询：月进销存 t_da_jxc_month 按门店、商品（按门店小计）汇总，条件与 GetParams 相同，限定授权门店与品牌
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The first list gives the selected columns and the second the matching GROUP BY
            // columns, in the same order and with b.unit_no in both, so a column added to one list
            // needs its counterpart in the other. The branch grant is tied to alias a and the
            // brand grant to alias b, and the two grant strings are joined into one before they
            // reach Build.
            return RptMonthJXCSql.Build(RptMonthJXCSql.Branch + "," + RptMonthJXCSql.BranchArea + "," + RptMonthJXCSql.Cls + "," + RptMonthJXCSql.Item + ", b.unit_no," + RptMonthJXCSql.Season, RptMonthJXCSql.BranchGroup + "," + RptMonthJXCSql.BranchAreaGroup + "," + RptMonthJXCSql.ClsGroup + "," + RptMonthJXCSql.ItemGroup + ", b.unit_no," + RptMonthJXCSql.SeasonGroup, conditions,
                GrantByBranch("a", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo), RptMonthJXCSql.AllKeys);
        }
        /// <summary>
        /// Grand total row for the monthly movement report. It should list the same columns as
        /// GetSumDictionary.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Each term is a plain SUM aliased to its own column name. The order differs from
            // GetSumDictionary, where pi_nottax_amt comes last instead of after nottax_amt, but
            // the set of 27 names is the same.
            return "SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,"
        + "SUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,"
        + "SUM(avg_cost_amt) AS avg_cost_amt,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,"
        + "SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,"
        + "SUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt)  AS nottax_amt,SUM(pi_nottax_amt) as pi_nottax_amt,"
        + "SUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) as mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt";
        }

        protected override string GetDefaultSort()
        {
            // Store number first, then item number, both ascending.
            return "branch_no asc,item_no asc";
        }

        /// <summary>
        /// Most filters match by prefix with a trailing %. Month and season are matched as given.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();
            // Each filter is added only when its key is present and its value is non-blank after
            // trimming; the ?. lets a JSON null come through as a null string, which IsNullOrEmpty
            // then skips. Month is passed trimmed with no wildcard, so " 03 " becomes "03" and
            // must equal the stored month text exactly.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>()?.Trim()))
                listParams.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            // Prefix match: a store value of " 01 " becomes "01%", which matches every store
            // number that starts with 01.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
                listParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
                listParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
                listParams.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
                listParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
                listParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
                listParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            // Year also gets the trailing %, so "2" matches every year value that starts with 2.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
                listParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
                listParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));

            // The list holds only the filters that were given, from none up to nine; an empty
            // conditions dictionary yields an empty list.
            return listParams;
        }


        /// <summary>
        /// Rows are grouped by store only, so each store gets one row for the month.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            // A new list is built on each call, so a caller that changes it does not affect later
            // calls.
            List<string> listFields = new List<string>();
            listFields.Add("branch_no");

            return listFields;
        }

        /// <summary>
        /// An empty list adds no extra grouped ordering; the default sort still applies.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> listFields = new List<string>();

            return listFields;
        }

        /// <summary>
        /// Per-group totals, keyed by output column. Dictionary.Add throws on a duplicate key, so
        /// each column may appear only once.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys are output column names and values wrap the SQL aggregate; every entry here is
            // a SUM over the column of the same name.
            Dictionary<string, SumExpression> _dic = new Dictionary<string, SumExpression>();
            _dic.Add("init_qty", new SumExpression("SUM(init_qty)"));
            _dic.Add("init_amt", new SumExpression("SUM(init_amt)"));
            _dic.Add("init_amt2", new SumExpression("SUM(init_amt2)"));
            _dic.Add("pi_qty", new SumExpression("SUM(pi_qty)"));
            _dic.Add("pi_amt", new SumExpression("SUM(pi_amt)"));
            _dic.Add("so_qty", new SumExpression("SUM(so_qty)"));
            _dic.Add("so_amt", new SumExpression("SUM(so_amt)"));
            _dic.Add("pos_qty", new SumExpression("SUM(pos_qty)"));
            _dic.Add("pos_amt", new SumExpression("SUM(pos_amt)"));
            _dic.Add("avg_cost_amt", new SumExpression("SUM(avg_cost_amt)"));
            _dic.Add("mi_qty", new SumExpression("SUM(mi_qty)"));
            _dic.Add("mi_amt", new SumExpression("SUM(mi_amt)"));
            _dic.Add("mo_qty", new SumExpression("SUM(mo_qty)"));
            _dic.Add("mo_amt", new SumExpression("SUM(mo_amt)"));
            _dic.Add("oo_qty", new SumExpression("SUM(oo_qty)"));
            _dic.Add("oo_amt", new SumExpression("SUM(oo_amt)"));
            _dic.Add("settle_qty", new SumExpression("SUM(settle_qty)"));
            _dic.Add("settle_amt", new SumExpression("SUM(settle_amt)"));
            _dic.Add("settle_amt2", new SumExpression("SUM(settle_amt2)"));
            _dic.Add("cost_change_amt", new SumExpression("SUM(cost_change_amt)"));
            _dic.Add("avg_profit_amt", new SumExpression("SUM(avg_profit_amt)"));
            _dic.Add("nottax_amt", new SumExpression("SUM(nottax_amt)"));
            _dic.Add("mo_cost_amt", new SumExpression("SUM(mo_cost_amt)"));
            _dic.Add("mi_cost_amt", new SumExpression("SUM(mi_cost_amt)"));
            _dic.Add("oo_cost_amt", new SumExpression("SUM(oo_cost_amt)"));
            _dic.Add("diff_cost_amt", new SumExpression("SUM(diff_cost_amt)"));
            _dic.Add("pi_nottax_amt", new SumExpression("SUM(pi_nottax_amt)"));
            return _dic;
        }
    }
}
