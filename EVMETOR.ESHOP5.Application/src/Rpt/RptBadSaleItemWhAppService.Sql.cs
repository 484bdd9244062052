/*
 * Builds the SQL text and its parameters for a slow-selling stock report. Every branch of trade
 * type '5' is paired with every item, and only pairs that have a branch price row with sale_flag
 * '0' are kept. Each row gets stock, net sales and profit over a date range. GetSqlString
 * assembles the query from optional conditions, the operator's branch grants and data-right
 * checks, and GetParams supplies the @ values that text references. The two methods must test each
 * condition the same way, because a placeholder with no matching parameter makes SQL Server reject
 * the query. Rows survive only where net sales quantity is at most @an_qty.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptBadSaleItemWhAppService : BaseReportAppService<RptBadsaleItemDTO> //滞销报表
    {
        /// <summary>
        /// Returns one statement in which subqueries a (branches), b (items) and c (branch prices)
        /// are combined, and then stock d and sales e are joined on. Each subquery's filters are
        /// appended right after its base WHERE, before its closing alias.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSqlString = new StringBuilder();

            // Subquery a starts with a fixed WHERE, so the optional branch filters below can all
            // begin with AND.
            sbSqlString.Append(@"SELECT a.branch_no, a.branch_name,
b.item_no, b.item_subno, b.item_name, b.season_no, b.year_no, b.item_clsname, b.brand_name, b.main_sup, b.season_name, b.sup_flag, 
CONVERT(CHAR(10), b.build_date, 120) AS build_date, ISNULL(c.sale_price, b.sale_price) AS sale_price, c.last_saledate, c.last_pmdate, c.last_dmdate,
ISNULL(d.stock_qty, 0) AS stock_qty, 
ISNULL(e.sale_qty, 0) AS sale_qty,
ISNULL(e.sale_amt, 0) AS sale_amt,
ISNULL(e.sale_amt, 0) - ISNULL(e.cost_amt, 0) AS profit_amt
FROM (
SELECT branch_no, branch_name
FROM t_bd_branch_info WITH(NOLOCK)
WHERE trade_type = '5'
");
            // The branch filter is a prefix match, because GetParams appends '%' to the trimmed
            // value.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSqlString.Append("AND branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sbSqlString.Append("AND branch_clsno LIKE @branch_area ");
            }

            // A null grant list applies no branch restriction, and an empty list means the
            // operator may see no branch at all.
            List<string> grantBranchNos = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (grantBranchNos != null)
            {
                if (grantBranchNos.Count == 0)
                {
                    // This always-false predicate empties the report instead of failing.
                    sbSqlString.Append("AND 1 = 2 ");
                }
                else
                {
                    // Only the first four characters of each branch code are matched against the
                    // grants. Each grant is quoted with single quotes doubled, so grants 0101 and
                    // 0102 give IN ('0101','0102').
                    sbSqlString.AppendFormat("AND LEFT(branch_no, 4 ) IN ({0}) ",
                        string.Join(",", grantBranchNos.Select(b => string.Format("'{0}'", (b ?? string.Empty).Replace("'", "''")))));
                }
            }

            // The CROSS JOIN makes every branch-item pair a candidate, so items that never sold at
            // a branch can still be reported. Unknown supplier flags fall back to the same label
            // as 'A'.
            sbSqlString.Append(@") a
CROSS JOIN (
SELECT a.item_no, a.item_subno, a.item_name, a.item_clsno, a.item_brand, a.sale_price, a.build_date, a.main_supcust, a.season_no, a.year_no,
b.item_clsname, c.item_brandname AS brand_name, d.sup_name AS main_sup, e.season_name,
CASE a.item_sup_flag
WHEN 'A' THEN '购销'
WHEN 'B' THEN '代销'
WHEN 'C' THEN '联营'
WHEN 'E' THEN '自产'
WHEN 'F' THEN '扣率代销'
ELSE '购销'
END AS sup_flag
FROM t_bd_item_info a WITH(NOLOCK)
LEFT JOIN t_bd_item_cls b WITH(NOLOCK) ON b.item_clsno = a.item_clsno
LEFT JOIN t_bd_item_brand c WITH(NOLOCK) ON c.item_brand = a.item_brand
LEFT JOIN t_bd_supcust_info d WITH(NOLOCK) ON a.main_supcust = d.supcust_no
LEFT JOIN t_bd_season_code e WITH(NOLOCK) ON e.season_id = a.season_no
");
            // The item subquery has no base WHERE, so the first filter added must start with WHERE
            // and every later one with AND. Each branch below switches this keyword after
            // appending.
            string queryWhere = "WHERE";
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbSqlString.AppendFormat("{0} a.item_no LIKE @item_no ", queryWhere);
                queryWhere = "AND";
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sbSqlString.AppendFormat("{0} a.item_subno LIKE @item_subno ", queryWhere);
                queryWhere = "AND";
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbSqlString.AppendFormat("{0} a.item_brand LIKE @item_brand ", queryWhere);
                queryWhere = "AND";
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbSqlString.AppendFormat("{0} a.item_clsno LIKE @item_clsno ", queryWhere);
                queryWhere = "AND";
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbSqlString.AppendFormat("{0} a.main_supcust LIKE @supcust_no ", queryWhere);
                queryWhere = "AND";
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sbSqlString.AppendFormat("{0} a.year_no LIKE @year_no ", queryWhere);
                queryWhere = "AND";
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season uses an exact match, while the other item filters use LIKE.
                sbSqlString.AppendFormat("{0} a.season_no = @season_id ", queryWhere);
                queryWhere = "AND";
            }

            // When nfilter is "1", the bi_auto_new_set system value decides whether recently built
            // items are excluded. Any other nfilter value, or a system value not starting with
            // "1/", adds nothing.
            if (conditions.ContainsKey("nfilter"))
            {
                string nFilter = conditions["nfilter"].ToString();
                if (nFilter == "1")
                {
                    // The system value is read as "1/<days>", so "1/30" gives a 30-day cutoff. If
                    // the part after the slash is not an integer, 7 days is used.
                    nFilter = _sysSetSrv.GetSystemValByVarId("bi_auto_new_set", string.Empty);
                    if (nFilter.Length > 2 && nFilter.StartsWith("1/"))
                    {
                        nFilter = nFilter.Substring(2);
                        int Days = 0;
                        if (!int.TryParse(nFilter, out Days))
                        {
                            Days = 7;
                        }
                        DateTime tmpDate = DateTime.Now.AddDays(-1 * Days);
                        // Items built on or before the cutoff are kept, and so are items with no
                        // build date. The cutoff is written into the SQL as a literal rather than
                        // passed as a parameter.
                        sbSqlString.AppendFormat("{0} (a.build_date <= '{1:yyyy-MM-dd HH:mm:ss}' OR a.build_date IS NULL) ", queryWhere, tmpDate);
                        queryWhere = "AND";
                    }
                }
            }
            DataRightType rightType;
            string compareValues;
            // Under price data authorization, an operator who passes CheckDataGrant is limited to
            // the brand or class codes in compareValues. An operator who fails it sees nothing.
            if (UsePriceDataAuthorization())
            {
                if (CheckDataGrant(currentOperId, out rightType, out compareValues))
                {
                    if (rightType == DataRightType.Brand)
                    {
                        // When brand_one_level_6bit is "1", the whole brand code is compared.
                        // Otherwise only the first two characters are compared against
                        // compareValues.
                        string brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel == "1")
                        {
                            sbSqlString.AppendFormat("{0} a.item_brand IN ({1}) ", queryWhere, compareValues);
                        }
                        else
                        {
                            sbSqlString.AppendFormat("{0} LEFT(a.item_brand, 2) IN ({1}) ", queryWhere, compareValues);
                        }
                    }
                    else if (rightType == DataRightType.ItemClass)
                    {
                        sbSqlString.AppendFormat("{0} LEFT(a.item_clsno, 2) IN ({1}) ", queryWhere, compareValues);
                    }
                    // A right type other than Brand or ItemClass appends no predicate, but the
                    // keyword still switches to AND.
                    queryWhere = "AND";
                }
                else
                {
                    sbSqlString.AppendFormat("{0} 1 = 2 ", queryWhere);
                    queryWhere = "AND";
                }
            }

            // Subquery c keeps only price rows with sale_flag '0'. Because it is an INNER JOIN, a
            // branch-item pair without such a row drops out of the report.
            sbSqlString.Append(@") b
INNER JOIN (
SELECT branch_no, item_no, sale_price,
CONVERT(CHAR(10), last_saledate, 120) AS last_saledate,
CONVERT(CHAR(10), last_pmdate, 120) AS last_pmdate,
CONVERT(CHAR(10), last_dmdate, 120) AS last_dmdate
FROM t_pc_branch_price WITH(NOLOCK)
WHERE sale_flag = '0'
");
            // Price rows are narrowed only when the branch condition has at least four characters.
            // They are then matched exactly against its first four characters, since price rows
            // are keyed by the four-character branch.
            if (conditions.ContainsKey("branch_no"))
            {
                string BranchNo = conditions["branch_no"].ToString().Trim();
                if (BranchNo.Length >= 4)
                {
                    sbSqlString.Append("AND branch_no = @branch_no1 ");
                }
            }
            // When ifilter is "1", only price rows with a last_pmdate or last_dmdate on or after
            // today minus Day days are kept. A missing or unparsable Day leaves Days at 0, which
            // means today only, and Day = 3 means three days before today or later.
            if (conditions.ContainsKey("ifilter"))
            {
                string iFilter = conditions["ifilter"].ToString();
                if (iFilter == "1")
                {
                    int Days = 0;
                    if (conditions.ContainsKey("Day"))
                    {
                        iFilter = conditions["Day"].ToString();
                        int.TryParse(iFilter, out Days);
                    }

                    String Date = DateTime.Now.AddDays(-1 * Days).ToString("yyyy-MM-dd");
                    sbSqlString.AppendFormat("AND (CONVERT(CHAR(10), last_pmdate, 120) >= '{0}' OR CONVERT(CHAR(10), last_dmdate, 120) >= '{0}') ", Date);
                }
            }

            // Prices join on the first four characters of the branch code, while stock and sales
            // join on the full code. In e, rows with db_no '-' add to sales and all other rows
            // subtract, so returns reduce the net figures. Cost is net quantity times that day's
            // cost_price from the daily summary for the four-character branch.
            sbSqlString.Append(@") c ON c.branch_no = LEFT(a.branch_no, 4) AND c.item_no = b.item_no
LEFT JOIN t_im_branch_stock d WITH(NOLOCK) ON d.branch_no = a.branch_no AND d.item_no = b.item_no
LEFT JOIN (
SELECT a.branch_no, a.item_no,
SUM(CASE a.db_no WHEN '-' THEN a.real_qty ELSE -a.real_qty END) AS sale_qty,
SUM(CASE a.db_no WHEN '-' THEN a.sheet_amt ELSE -a.sheet_amt END) AS sale_amt,
SUM(CASE a.db_no WHEN '-' THEN a.real_qty ELSE -a.real_qty END * b.cost_price) AS cost_amt
FROM t_im_flow a WITH(NOLOCK)
INNER JOIN t_da_jxc_daysum b WITH(NOLOCK) ON b.item_no = a.item_no AND b.oper_date = CONVERT(CHAR(10), a.oper_date, 120) AND b.branch_no = LEFT(a.branch_no, 4)
WHERE a.trans_no IN ('SO', 'RI', 'PT')
AND CONVERT(CHAR(10), a.oper_date, 120) BETWEEN @as_bdate AND @as_edate
GROUP BY a.branch_no, a.item_no
) e ON e.branch_no = a.branch_no AND e.item_no = b.item_no
WHERE ISNULL(e.sale_qty, 0) <= @an_qty
");
            // When only_validStock is true, pairs with zero stock are dropped. Pairs with no stock
            // row are dropped too, because a NULL stock_qty fails the <> test.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                sbSqlString.Append("AND d.stock_qty <> 0 ");
            }

            // The caller runs this text with the list that GetParams builds from the same
            // conditions.
            return sbSqlString.ToString();
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // These defaults stand for an open range when either date is missing or empty.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tempBeginDate != null && tempBeginDate.HasValue)
                {
                    beginDate = tempBeginDate.Value;
                }
            }
            sqlParams.Add(new SqlParameter("@as_bdate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (tempEndDate != null && tempEndDate.HasValue)
                {
                    // An end date of today or later is replaced by time when time is supplied.
                    // Otherwise the range runs to 23:59:59 of the given end date, so an end date
                    // of the 5th covers the whole of the 5th.
                    if (DateTime.Compare(tempEndDate.Value, DateTime.Now.Date) >= 0 && time != null && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = tempEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@as_edate", endDate));
            // A missing or empty an_qty defaults to 0, which keeps only pairs whose net sales are
            // zero or negative.
            if (!conditions.ContainsKey("an_qty") || string.IsNullOrEmpty(conditions["an_qty"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@an_qty", 0));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@an_qty", Convert.ToInt32(conditions["an_qty"])));
            }
            if (conditions.ContainsKey("branch_no"))
            {
                string BranchNo = conditions["branch_no"].ToString().Trim();
                // The trailing '%' turns the branch LIKE into a prefix match. This parameter is
                // added whenever the key exists, even when its value is empty.
                sqlParams.Add(new SqlParameter("@branch_no", BranchNo+'%'));
                if (BranchNo.Length >= 4)
                {
                    // Matches the four-character exact comparison in the price subquery, so
                    // "010105" gives @branch_no1 = "0101".
                    sqlParams.Add(new SqlParameter("@branch_no1", BranchNo.Substring(0, 4)));
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // No '%' is appended here, so the LIKE on main_supcust behaves as an equality test
                // unless the value itself contains wildcards.
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is passed as given, to match the exact comparison in the item subquery.
                sqlParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return sqlParams;
        }
    }
}
