/*
 * Supplies the base report service with the row SQL, the totals SQL, a default sort and the SQL
 * parameters for a monthly stock-flow report. GetSqlString hands RptMonthJXCSql.Build the select
 * columns, the matching group columns, the request conditions and the branch and brand grant
 * filters. GetParams reads the same conditions dictionary and adds a parameter only for keys whose
 * trimmed value is not blank.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text; using System.Threading.Tasks; using System.Web;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Rpt {
    /// <summary>
    /// Monthly stock-flow analysis report. It is filtered by month instead of by a date range.
    /// </summary>
    public class RptMonthJXCAnalysisAppService : BaseReportAppService<RptMonthJXCAnalysisDTO> {
        /// <summary>
        /// 行查询：月进销存 t_da_jxc_month 按门店、商品汇总，条件与 GetParams 相同，限定授权门店与品牌
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The first list gives the selected columns and the second gives the group columns,
            // with b.unit_no written into both, so keep the two lists in step when adding a
            // column. The branch grant on alias a and the brand grant on alias b are joined into
            // one string, so both restrictions apply together.
            return RptMonthJXCSql.Build(RptMonthJXCSql.Branch + "," + RptMonthJXCSql.BranchArea + "," + RptMonthJXCSql.Cls + "," + RptMonthJXCSql.Item + ", b.unit_no," + RptMonthJXCSql.Season, RptMonthJXCSql.BranchGroup + "," + RptMonthJXCSql.BranchAreaGroup + "," + RptMonthJXCSql.ClsGroup + "," + RptMonthJXCSql.ItemGroup + ", b.unit_no," + RptMonthJXCSql.SeasonGroup, conditions,
                GrantByBranch("a", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo), RptMonthJXCSql.AllKeys);
        }
        /// <summary>
        /// In SQL, SUM skips NULL values and returns NULL only when every value in the column is
        /// NULL.
        /// </summary>
        protected override string GetSumSqlString() {
            // The aliases have to match the properties of RptMonthJXCAnalysisDTO, because the
            // totals row is mapped onto that type.
            return "SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,\r\nSUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,\r\nSUM(avg_cost_amt) AS avg_cost_amt,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,\r\nSUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,\r\nSUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt)  AS nottax_amt,\r\nSUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) as mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt";
        }
        /// <summary>
        /// Returned as a bare column name with no table alias.
        /// </summary>
        protected override string GetDefaultSort() {
            return "item_no";
        }
        /// <summary>
        /// Each filter uses the same guard. The key must be present, and its value, converted with
        /// ToObject&lt;string&gt; and trimmed, must not be empty. The ?. keeps a null token from
        /// throwing in Trim, and a missing or blank filter adds no parameter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) {
            List<SqlParameter> listParam = new List<SqlParameter>();
            // The month text is passed untrimmed of format and unparsed, so its format is checked
            // only where @month is used. If it is blank, the parameter is left out altogether.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>()?.Trim())) {
                string sDate=conditions["month"].ToObject<string>().Trim();
                // The trimmed text is stored as a string, not converted to a date type.
                listParam.Add(new SqlParameter("@month",sDate));
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim())) {
                // Prefix match on the branch code. The other text filters below work the same way,
                // except season_id, which is matched exactly.
                listParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim())) {
                // For example, an item_no of " A1 " becomes the parameter value "A1%".
                listParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim())) {
                // The token is read and trimmed a second time here, and the same happens in every
                // branch below.
                listParam.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim())) {
                listParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim())) {
                // The trailing % is appended after trimming, so inner spaces stay part of the
                // prefix.
                listParam.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim())) {
                listParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim())) {
                // year_no is also prefix-matched, so a partial year such as "20" matches every
                // year_no beginning with those characters.
                listParam.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));//还要带%，模糊匹配，defect：4158
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim())) {

                // No % is appended, so season_id matches only when the whole trimmed value is
                // equal.
                listParam.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // The list is empty when no condition is set, and its order follows the checks above,
            // not the order of the request.
            return listParam;
        }
    }
}
