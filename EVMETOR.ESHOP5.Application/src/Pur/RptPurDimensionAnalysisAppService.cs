/*
 * Builds the SQL and parameters for a purchase report that crosses two chosen item dimensions, out
 * of class, brand, year, season, color and size, and gives purchase quantity and amount per pair
 * of values. GetSqlString reads the request conditions into a _QueryParam and picks one of fifteen
 * private builders by the pair of dimension ids. GetParams reads the same conditions again into a
 * second _QueryParam and adds a SqlParameter for each filter that the builder's SQL refers to, so
 * the two methods must agree on which filters are present. Each builder's SQL returns the columns
 * id_1, name_1, id_2, name_2, pi_qty and pi_amt, and GetSumSqlString and GetDefaultSort name those
 * same columns. Pairs that include color or size take signed totals from t_im_flow rows joined
 * through the barcode, and the other pairs sum pi_qty and pi_amt from t_da_jxc_daysum.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 畅滞货分析报表
    /// </summary>
    public class RptPurDimensionAnalysisAppService : BasePurchaseReportAppService<RptPurDimensionAnalysisDTO>
    {
        #region<重写:查询通用方法>
        /// <summary>
        /// Reads the request conditions into a fresh _QueryParam, then works through the pair tests
        /// and returns the SQL text of the first builder whose pair matches. The chosen dimensions
        /// therefore decide both the tables read and what the totals mean.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A new instance per call keeps Dim1, Dim2 and the filters from carrying over between
            // requests. Properties left unset stay null, and the builders' IsNullOrEmpty tests
            // read null as no filter.
            _QueryParam param = new _QueryParam();

            // dim1 and dim2 are required keys, so a missing one throws KeyNotFoundException. val1,
            // val2, the dates and the branch are optional and default to empty, which means no
            // filter.
            string dim1 = conditions["dim1"].ToString();
            string dim2 = conditions["dim2"].ToString();
            // These start as empty rather than null, so the value passed to Add is never null when
            // the key is absent and is tested the same way as a value that was given but blank.
            string val1 = string.Empty;
            string val2 = string.Empty;
            // Trim runs before the builders test for empty, so a value made only of spaces adds no
            // clause and no parameter.
            if (conditions.ContainsKey("val1"))
            {
                val1 = conditions["val1"].ToString().Trim();
            }
            if (conditions.ContainsKey("val2"))
            {
                val2 = conditions["val2"].ToString().Trim();
            }

            // An unknown dimension id leaves Dim1 or Dim2 null, and the ContainsId calls below
            // then throw NullReferenceException.
            param.Add(dim1, val1, dim2, val2);

            // The dates stay as strings here. The SQL text depends only on whether they are empty,
            // and any parsing happens in GetParams.
            if (conditions.ContainsKey("beginDate"))
            {
                param.BeginDate = conditions["beginDate"].ToString().Trim();
            }
            if (conditions.ContainsKey("endDate"))
            {
                param.EndDate = conditions["endDate"].ToString().Trim();
            }
            // When branch_no is absent, BranchNo stays null, no branch clause is written, and the
            // totals cover all branches.
            if (conditions.ContainsKey("branch_no"))
            {
                param.BranchNo = conditions["branch_no"].ToString().Trim();
            }

            // ContainsId ignores order, so each of the 15 pairs of the six dimensions needs only
            // one test. For example, dim1 "brand" with dim2 "cls" still reaches ItemClsAndBrand,
            // and id_1/name_1 follow dim1.
            if (param.ContainsId("cls", "brand"))
            {
                // Each builder receives the whole param object and reads the dimension values, the
                // dates and the branch from it, so nothing else needs to be passed.
                return ItemClsAndBrand(param);
            }
            else if (param.ContainsId("cls", "year"))
            {
                return ItemClsAndYear(param);
            }
            else if (param.ContainsId("cls", "season"))
            {
                return ItemClsAndSeason(param);
            }
            else if (param.ContainsId("cls", "color"))
            {
                return ItemClsAndColor(param);
            }
            else if (param.ContainsId("cls", "size"))
            {
                return ItemClsAndSize(param);
            }
            else if (param.ContainsId("brand", "year"))
            {
                // From this test on, cls is already ruled out, so each remaining test pairs brand,
                // year, season or color only with a dimension that follows it in that list.
                return ItemBrandAndYear(param);
            }
            else if (param.ContainsId("brand", "season"))
            {
                return ItemBrandAndSeason(param);
            }
            else if (param.ContainsId("brand", "color"))
            {
                return ItemBrandAndColor(param);
            }
            else if (param.ContainsId("brand", "size"))
            {
                return ItemBrandAndSize(param);
            }
            else if (param.ContainsId("year", "season"))
            {
                return ItemYearAndSeason(param);
            }
            else if (param.ContainsId("year", "color"))
            {
                return ItemYearAndColor(param);
            }
            else if (param.ContainsId("year", "size"))
            {
                return ItemYearAndSize(param);
            }
            else if (param.ContainsId("season", "color"))
            {
                return ItemSeasonAndColor(param);
            }
            else if (param.ContainsId("season", "size"))
            {
                return ItemSeasonAndSize(param);
            }
            else if (param.ContainsId("color", "size"))
            {
                return ItemColorAndSize(param);
            }
            else
            {
                // Reached when both dimensions are the same, for example "cls" and "cls". This
                // returns one row of empty ids and zero totals with the same columns as a real
                // result, so the summing and sorting still work.
                return "select '' as id_1, '' as name_1, '' as id_2, '' as name_2, 0 as pi_qty, 0 as pi_amt";
            }
        }

        /// <summary>
        /// 取得需要求和统计的字段Sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The names refer to the pi_qty and pi_amt aliases that every generated query outputs.
            // Renaming them in one place only breaks the totals row.
            return "SUM(pi_qty) AS pi_qty, SUM(pi_amt) AS pi_amt";
        }

        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // id_1 and id_2 are the aliases set in each query's outer SELECT, not table columns.
            return "id_1, id_2";
        }

        /// <summary>
        /// 取得Sql参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">查询当天月结时间</param>
        /// <returns>Sql参数表</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            // Builds only the parameters the SQL from GetSqlString refers to. Each test here
            // matches an IsNullOrEmpty test that decides whether a clause is appended there.
            List<SqlParameter> paramList = new List<SqlParameter>();

            // This instance is filled by the same steps as in GetSqlString, so the IsNullOrEmpty
            // tests below see the same values that decided which clauses the SQL contains. If the
            // parsing changes in one method but not the other, the SQL can name a parameter that
            // this list does not supply.
            _QueryParam param = new _QueryParam();

            string dim1 = conditions["dim1"].ToString();
            string dim2 = conditions["dim2"].ToString();
            string val1 = string.Empty;
            string val2 = string.Empty;
            if (conditions.ContainsKey("val1"))
            {
                val1 = conditions["val1"].ToString().Trim();
            }
            if (conditions.ContainsKey("val2"))
            {
                val2 = conditions["val2"].ToString().Trim();
            }

            // Add copies the catalogue entry, so Dim1.IdField and Dim2.IdField below are the
            // catalogue column names, and the builders use the same names for their parameters.
            param.Add(dim1, val1, dim2, val2);

            if (conditions.ContainsKey("beginDate"))
            {
                param.BeginDate = conditions["beginDate"].ToString().Trim();
            }
            if (conditions.ContainsKey("endDate"))
            {
                param.EndDate = conditions["endDate"].ToString().Trim();
            }
            if (conditions.ContainsKey("branch_no"))
            {
                param.BranchNo = conditions["branch_no"].ToString().Trim();
            }

            // The begin date is only checked here. The raw string is sent as the value, and SQL
            // Server converts it when comparing.
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                DateTime time1;
                // time1 serves only this test, and the parsed value is dropped. DateTime.TryParse
                // reads the string with the current culture, so which strings count as valid
                // depends on the culture settings of the process.
                if (!DateTime.TryParse(param.BeginDate, out time1))
                {
                    // The clause "oper_date >= @begin_date" is already in the SQL whenever
                    // BeginDate is non-empty. An unparseable value therefore still needs a
                    // parameter, and the low bound makes the filter let every row through.
                    paramList.Add(new SqlParameter("@begin_date", "1900-1-1"));
                }
                else
                {
                    // The string becomes an NVarChar parameter. In the t_im_flow queries it is
                    // compared as text with a yyyy-mm-dd string, so there the comparison follows
                    // character order rather than date order.
                    paramList.Add(new SqlParameter("@begin_date", param.BeginDate));
                }
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                DateTime time2;
                // The end date is checked on its own, so one bound can be sent as given while the
                // other is replaced by its fallback value.
                if (!DateTime.TryParse(param.EndDate, out time2))
                {
                    // The same rule applies to the end date. The far-future bound keeps "<=
                    // @end_date" from excluding any row.
                    paramList.Add(new SqlParameter("@end_date", "3999-1-1"));
                }
                else
                {
                    paramList.Add(new SqlParameter("@end_date", param.EndDate));
                }
            }
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                // Queries over t_da_jxc_daysum compare branch_no for equality. Queries over
                // t_im_flow compare LEFT(branch_no, 4) with this value, so there it matches every
                // branch whose number starts with these characters.
                paramList.Add(new SqlParameter("@branch_no", param.BranchNo));
            }
            // The parameter name comes from the dimension's IdField, for example "@season_id" or
            // "@year_no". The SQL builders use exactly these names, even where the column compared
            // has another name, such as b.season_no.
            if (!string.IsNullOrEmpty(param.Dim1.Value))
            {
                // "[NULL]" selects rows whose id is empty. It becomes '' here, and the year
                // queries compare ISNULL(year_no, ''), so items with no year are matched as well.
                // The clause itself is added because "[NULL]" is not an empty string.
                paramList.Add(new SqlParameter("@" + param.Dim1.IdField, (param.Dim1.Value == "[NULL]" ? string.Empty : param.Dim1.Value)));
            }
            // Dim2 takes its parameter name from its own IdField. Each catalogue entry has a
            // different IdField, so two different dimensions never produce the same parameter
            // name.
            if (!string.IsNullOrEmpty(param.Dim2.Value))
            {
                paramList.Add(new SqlParameter("@" + param.Dim2.IdField, (param.Dim2.Value == "[NULL]" ? string.Empty : param.Dim2.Value)));
            }

            // The list holds zero to five parameters: begin date, end date, branch and the two
            // dimension values. When no optional filter is set it is empty, and the SQL then
            // refers to no parameter.
            return paramList;
        }
        #endregion

        #region<专用方法>
        /// <summary>
        /// Each builder produces t1, every combination of the two dimensions' master rows made by a
        /// CROSS JOIN, and left-joins t2, the purchase totals. Combinations with no purchases still
        /// appear, with ISNULL making their totals 0.
        /// </summary>
        private string ItemClsAndBrand(_QueryParam param)
        {
            // clsNo and brandCode hold the trimmed filter values, and an empty one leaves that
            // side of the pair unrestricted.
            string clsNo = string.Empty;
            string brandCode = string.Empty;
            // Dim1 and Dim2 may arrive in either order, so the values are picked by IdField. The
            // SELECT list still follows Dim1 then Dim2 through the format arguments.
            if (param.Dim1.IdField == "item_clsno")
            {
                clsNo = param.Dim1.Value;
                brandCode = param.Dim2.Value;
            }
            else
            {
                clsNo = param.Dim2.Value;
                brandCode = param.Dim1.Value;
            }

            StringBuilder sb = new StringBuilder();
            // Placeholders {0} to {3} take the column names of Dim1 and Dim2, and these must be
            // columns of t1. For example, dim1 brand with dim2 cls gives t1.item_brand AS id_1,
            // t1.item_brandname AS name_1, t1.item_clsno AS id_2 and t1.item_clsname AS name_2.
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.item_clsno, a.item_clsname, b.item_brand, b.item_brandname
FROM t_bd_item_cls a WITH(NOLOCK)
CROSS JOIN t_bd_item_brand b WITH(NOLOCK)
WHERE LEN(a.item_clsno) = 2
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            // This clause extends the WHERE written just above, so it starts with AND.
            if (!string.IsNullOrEmpty(clsNo))
            {
                // t1 holds only two-character classes, so this comparison of the whole code keeps
                // one class. A longer code matches no t1 row, and the result is then empty.
                sb.Append("AND a.item_clsno = @item_clsno ");
            }
            // With only a brand set, t1 keeps every two-character class paired with that one
            // brand.
            if (!string.IsNullOrEmpty(brandCode))
            {
                sb.Append("AND b.item_brand = @item_brand ");
            }
            // t2 sums the day-summary pi_qty and pi_amt per top-level class and brand.
            // LEFT(b.item_clsno, 2) rolls sub-classes up, so an item in class 0103 adds to the 01
            // row of t1.
            sb.Append(@") t1
LEFT JOIN (
SELECT LEFT(b.item_clsno, 2) AS item_clsno, b.item_brand,
SUM(a.pi_qty) AS pi_qty, SUM(pi_amt) AS pi_amt
FROM t_da_jxc_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");

            // wh holds "WHERE" until the first clause is written and "AND" after that, so any
            // subset of the optional filters produces valid SQL.
            string wh = "WHERE";
            // These filters act only inside t2. They shrink the totals but never remove t1 rows,
            // so a class and brand with no purchases in the chosen branch or dates still appears,
            // with zeros.
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} a.branch_no = @branch_no ", wh);
                wh = "AND";
            }
            // The class filter appears in both halves. In t1 it limits the rows listed, and here
            // it limits the day-summary rows summed before the join.
            if (!string.IsNullOrEmpty(clsNo))
            {
                sb.AppendFormat("{0} LEFT(b.item_clsno, 2) = @item_clsno ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(brandCode))
            {
                sb.AppendFormat("{0} b.item_brand = @item_brand ", wh);
                wh = "AND";
            }
            // Both date bounds are inclusive, so a day-summary row dated exactly on either bound
            // is counted.
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} a.oper_date >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} a.oper_date <= @end_date ", wh);
                wh = "AND";
            }

            // The GROUP BY expressions must match the t2 select list and the ON keys. Otherwise
            // one t1 row can match several t2 rows, or none.
            sb.Append(@"GROUP BY LEFT(b.item_clsno, 2), b.item_brand
) t2 ON t1.item_clsno = t2.item_clsno AND t1.item_brand = t2.item_brand ");

            // The text ends at the ON clause, with no ORDER BY and no outer WHERE. Its column
            // aliases are the ones that GetSumSqlString and GetDefaultSort name.
            return sb.ToString();
        }

        /// <summary>
        /// Year has no master table, so t1 takes the distinct years from t_bd_item_info. A NULL
        /// year becomes '' and forms its own row, shown with an empty id.
        /// </summary>
        private string ItemClsAndYear(_QueryParam param)
        {
            string clsNo = string.Empty;
            string year = string.Empty;
            // The test checks only the class IdField. Any other Dim1 here must be year, because
            // this builder is reached only for the cls and year pair.
            if (param.Dim1.IdField == "item_clsno")
            {
                clsNo = param.Dim1.Value;
                year = param.Dim2.Value;
            }
            else
            {
                clsNo = param.Dim2.Value;
                year = param.Dim1.Value;
            }

            StringBuilder sb = new StringBuilder();
            // The year entry's NameField is also year_no, so the id and name columns for year both
            // show the year value. t1 exposes year_no once, and both placeholders read it.
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.item_clsno, a.item_clsname, ISNULL(b.year_no, '') AS year_no
FROM t_bd_item_cls a WITH(NOLOCK)
CROSS JOIN (
SELECT DISTINCT ISNULL(year_no, '') AS year_no FROM t_bd_item_info WITH(NOLOCK) ) b
WHERE LEN(a.item_clsno) = 2
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(clsNo))
            {
                sb.Append("AND a.item_clsno = @item_clsno ");
            }
            if (!string.IsNullOrEmpty(year))
            {
                // ISNULL is repeated here so that a "[NULL]" filter, sent as '', matches the ''
                // row from the subquery.
                sb.Append("AND ISNULL(b.year_no, '') = @year_no ");
            }
            sb.Append(@") t1
LEFT JOIN (
SELECT LEFT(b.item_clsno, 2) AS item_clsno, ISNULL(b.year_no, '') AS year_no,
SUM(a.pi_qty) AS pi_qty, SUM(pi_amt) AS pi_amt
FROM t_da_jxc_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            // wh starts again at WHERE because t2 has no fixed WHERE of its own. The t1 clauses
            // above were written with a literal AND after the LEN test.
            string wh = "WHERE";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} a.branch_no = @branch_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(clsNo))
            {
                sb.AppendFormat("{0} LEFT(b.item_clsno, 2) = @item_clsno ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(year))
            {
                // This mirrors the ISNULL in the GROUP BY, so filtering and grouping treat a
                // missing year the same way.
                sb.AppendFormat("{0} ISNULL(b.year_no, '') = @year_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} a.oper_date >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} a.oper_date <= @end_date ", wh);
                wh = "AND";
            }

            // NULL years group into the '' row here, and the ON clause matches that row with t1's
            // '' row. Without ISNULL on both sides, NULL = NULL would not join, and purchases of
            // items with no year would drop out.
            sb.Append(@"GROUP BY LEFT(b.item_clsno, 2), ISNULL(b.year_no, '')
) t2 ON t1.item_clsno = t2.item_clsno AND t1.year_no = t2.year_no ");

            return sb.ToString();
        }

        /// <summary>
        /// Seasons come from the t_bd_season_code master table in t1, while t2 groups by the item's
        /// season_no, and the join links the two by value.
        /// </summary>
        private string ItemClsAndSeason(_QueryParam param)
        {
            string clsNo = string.Empty;
            string season = string.Empty;
            if (param.Dim1.IdField == "item_clsno")
            {
                clsNo = param.Dim1.Value;
                season = param.Dim2.Value;
            }
            else
            {
                clsNo = param.Dim2.Value;
                season = param.Dim1.Value;
            }

            StringBuilder sb = new StringBuilder();
            // Here t1 exposes season_id and season_name, which match the season entry's IdField
            // and NameField, so the placeholders resolve whichever order the pair arrives in.
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.item_clsno, a.item_clsname, b.season_id, b.season_name
FROM t_bd_item_cls a WITH(NOLOCK)
CROSS JOIN t_bd_season_code b WITH(NOLOCK)
WHERE LEN(a.item_clsno) = 2
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(clsNo))
            {
                sb.Append("AND a.item_clsno = @item_clsno ");
            }
            if (!string.IsNullOrEmpty(season))
            {
                sb.Append("AND b.season_id = @season_id ");
            }
            sb.Append(@") t1
LEFT JOIN (
SELECT LEFT(b.item_clsno, 2) AS item_clsno, b.season_no,
SUM(a.pi_qty) AS pi_qty, SUM(pi_amt) AS pi_amt
FROM t_da_jxc_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            string wh = "WHERE";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} a.branch_no = @branch_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(clsNo))
            {
                sb.AppendFormat("{0} LEFT(b.item_clsno, 2) = @item_clsno ", wh);
                wh = "AND";
            }
            // This t2 clause narrows the sums, and the t1 clause above narrows the rows listed.
            // Both use the one @season_id parameter.
            if (!string.IsNullOrEmpty(season))
            {
                sb.AppendFormat("{0} b.season_no = @season_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} a.oper_date >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} a.oper_date <= @end_date ", wh);
                wh = "AND";
            }

            // A t2 row whose season_no matches no season_id in t_bd_season_code has no t1 partner,
            // so the LEFT JOIN leaves its purchases out of the result.
            sb.Append(@"GROUP BY LEFT(b.item_clsno, 2), b.season_no
) t2 ON t1.item_clsno = t2.item_clsno AND t1.season_id = t2.season_no ");

            return sb.ToString();
        }

        private string ItemClsAndColor(_QueryParam param)
        {
            string clsNo = string.Empty;
            string color = string.Empty;
            if (param.Dim1.IdField == "item_clsno")
            {
                clsNo = param.Dim1.Value;
                color = param.Dim2.Value;
            }
            else
            {
                clsNo = param.Dim2.Value;
                color = param.Dim1.Value;
            }

            StringBuilder sb = new StringBuilder();
            // t1 pairs every two-character class with every color code. With no filters, the
            // result has as many rows as there are classes times colors.
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.item_clsno, a.item_clsname, b.color_id, b.color_name
FROM t_bd_item_cls a WITH(NOLOCK)
CROSS JOIN t_bd_color_code b WITH(NOLOCK)
WHERE LEN(a.item_clsno) = 2
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(clsNo))
            {
                sb.Append("AND a.item_clsno = @item_clsno ");
            }
            if (!string.IsNullOrEmpty(color))
            {
                sb.Append("AND b.color_id = @color_id ");
            }
            // Colour and size exist only on the barcode, so these totals are computed from
            // movement rows in t_im_flow, joined through item_barcode, rather than from the
            // day-summary table.
            sb.Append(@") t1
LEFT JOIN (
SELECT LEFT(b.item_clsno, 2) AS item_clsno, c.color_id,
SUM(CASE db_no WHEN '+' THEN a.real_qty ELSE -a.real_qty END) AS pi_qty,
SUM(CASE db_no WHEN '+' THEN a.real_qty * a.price ELSE -a.real_qty * a.price END) AS pi_amt
FROM t_im_flow a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
INNER JOIN t_bd_item_barcode c WITH(NOLOCK) ON a.item_barcode = c.item_barcode
WHERE a.trans_no IN ('PI', 'RO')
");
            // The flow totals above are signed: a row with db_no '+' adds real_qty and real_qty *
            // price, and any other db_no subtracts them. For example, a '+' row of 10 at price 5
            // and a '-' row of 3 at price 5 give pi_qty 7 and pi_amt 35. wh starts at AND because
            // that text already ends in a WHERE on trans_no.
            string wh = "AND";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                // Only the first four characters of the flow's branch number are compared, so this
                // matches a group of branches rather than a single one.
                sb.AppendFormat("{0} LEFT(a.branch_no, 4) = @branch_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(clsNo))
            {
                // Class is matched on the item's first two characters, as in the day-summary
                // builders, because t1 lists only two-character classes.
                sb.AppendFormat("{0} LEFT(b.item_clsno, 2) = @item_clsno ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(color))
            {
                // color_id is read from the barcode row c, not from the item, so a flow counts
                // under the color of the barcode it was recorded with.
                sb.AppendFormat("{0} c.color_id = @color_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                // Style 120 with CHAR(10) keeps only the yyyy-mm-dd part. This drops the time of
                // day, so an end date given as a plain day includes everything on that day.
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) <= @end_date ", wh);
                wh = "AND";
            }

            // Because the grouping is by c.color_id, one item with barcodes in several colors
            // spreads its flows over several t2 rows, one per color.
            sb.Append(@"GROUP BY LEFT(b.item_clsno, 2), c.color_id
) t2 ON t1.item_clsno = t2.item_clsno AND t1.color_id = t2.color_id ");

            return sb.ToString();
        }

        private string ItemClsAndSize(_QueryParam param)
        {
            string clsNo = string.Empty;
            string size = string.Empty;
            if (param.Dim1.IdField == "item_clsno")
            {
                clsNo = param.Dim1.Value;
                size = param.Dim2.Value;
            }
            else
            {
                clsNo = param.Dim2.Value;
                size = param.Dim1.Value;
            }

            // This initial value is never used, because wh is set to "AND" before the first
            // conditional clause.
            string wh = "WHERE";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.item_clsno, a.item_clsname, b.size_id, b.size_name
FROM t_bd_item_cls a WITH(NOLOCK)
CROSS JOIN t_bd_size_code b WITH(NOLOCK)
WHERE LEN(a.item_clsno) = 2
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(clsNo))
            {
                sb.Append("AND a.item_clsno = @item_clsno ");
            }
            if (!string.IsNullOrEmpty(size))
            {
                sb.Append("AND b.size_id = @size_id ");
            }
            sb.Append(@") t1
LEFT JOIN (
SELECT LEFT(b.item_clsno, 2) AS item_clsno, c.size_id,
SUM(CASE db_no WHEN '+' THEN a.real_qty ELSE -a.real_qty END) AS pi_qty,
SUM(CASE db_no WHEN '+' THEN a.real_qty * a.price ELSE -a.real_qty * a.price END) AS pi_amt
FROM t_im_flow a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
INNER JOIN t_bd_item_barcode c WITH(NOLOCK) ON a.item_barcode = c.item_barcode
WHERE a.trans_no IN ('PI', 'RO')
");
            // This is set to AND because the t2 text above already ends in a WHERE on trans_no,
            // and each clause added here extends that WHERE.
            wh = "AND";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} LEFT(a.branch_no, 4) = @branch_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(clsNo))
            {
                sb.AppendFormat("{0} LEFT(b.item_clsno, 2) = @item_clsno ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(size))
            {
                // size_id also comes from the barcode row, the same row that supplies the color in
                // the color builders.
                sb.AppendFormat("{0} c.size_id = @size_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) <= @end_date ", wh);
                wh = "AND";
            }

            // The GROUP BY keys are the ON keys below. A size in t2 that is absent from
            // t_bd_size_code has no t1 partner and drops out.
            sb.Append(@"GROUP BY LEFT(b.item_clsno, 2), c.size_id
) t2 ON t1.item_clsno = t2.item_clsno AND t1.size_id = t2.size_id ");

            return sb.ToString();
        }

        /// <summary>
        /// Both halves read day-summary and item data as the class builders do, but brand is
        /// matched on its whole code, with no prefix roll-up like the one for class.
        /// </summary>
        private string ItemBrandAndYear(_QueryParam param)
        {
            string brand = string.Empty;
            string year = string.Empty;
            if (param.Dim1.IdField == "item_brand")
            {
                brand = param.Dim1.Value;
                year = param.Dim2.Value;
            }
            else
            {
                brand = param.Dim2.Value;
                year = param.Dim1.Value;
            }

            // Brand tables have no fixed WHERE in the t1 part, unlike the class queries, so the
            // first t1 filter opens one with "WHERE".
            string wh = "WHERE";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.item_brand, a.item_brandname, ISNULL(b.year_no, '') AS year_no
FROM t_bd_item_brand a WITH(NOLOCK)
CROSS JOIN (
SELECT DISTINCT ISNULL(year_no, '') AS year_no FROM t_bd_item_info WITH(NOLOCK) ) b
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(brand))
            {
                // The first of the brand and year filters writes WHERE and the second writes AND.
                // With neither filter, t1 is every brand crossed with every distinct year.
                sb.AppendFormat("{0} a.item_brand = @item_brand ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(year))
            {
                sb.AppendFormat("{0} ISNULL(b.year_no, '') = @year_no ", wh);
                wh = "AND";
            }
            sb.Append(@") t1
LEFT JOIN (
SELECT b.item_brand, ISNULL(b.year_no, '') AS year_no, SUM(a.pi_qty) AS pi_qty, SUM(pi_amt) AS pi_amt
FROM t_da_jxc_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            // wh is reset because the t2 subquery starts its own WHERE, independent of the t1
            // clauses written above.
            wh = "WHERE";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} a.branch_no = @branch_no ", wh);
                wh = "AND";
            }
            // Brand also appears in t2, so the sums are narrowed before grouping and not only the
            // rows listed.
            if (!string.IsNullOrEmpty(brand))
            {
                sb.AppendFormat("{0} b.item_brand = @item_brand ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(year))
            {
                sb.AppendFormat("{0} ISNULL(b.year_no, '') = @year_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} a.oper_date >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} a.oper_date <= @end_date ", wh);
                wh = "AND";
            }
            // Grouping by the same ISNULL expression as the select list lets t2's '' year match
            // t1's '' year in the ON clause.
            sb.Append(@"GROUP BY b.item_brand, ISNULL(b.year_no, '')
) t2 ON t1.item_brand = t2.item_brand AND t1.year_no = t2.year_no ");

            return sb.ToString();
        }

        private string ItemBrandAndSeason(_QueryParam param)
        {
            string brand = string.Empty;
            string season = string.Empty;
            if (param.Dim1.IdField == "item_brand")
            {
                brand = param.Dim1.Value;
                season = param.Dim2.Value;
            }
            else
            {
                brand = param.Dim2.Value;
                season = param.Dim1.Value;
            }

            // wh serves the t1 filters first and is set back to WHERE before the t2 filters,
            // because each subquery builds its own WHERE.
            string wh = "WHERE";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.item_brand, a.item_brandname, b.season_id, b.season_name
FROM t_bd_item_brand a WITH(NOLOCK)
CROSS JOIN t_bd_season_code b WITH(NOLOCK)
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(brand))
            {
                sb.AppendFormat("{0} a.item_brand = @item_brand ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(season))
            {
                sb.AppendFormat("{0} b.season_id = @season_id ", wh);
                wh = "AND";
            }
            sb.Append(@") t1
LEFT JOIN (
SELECT b.item_brand, b.season_no, SUM(a.pi_qty) AS pi_qty, SUM(pi_amt) AS pi_amt
FROM t_da_jxc_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            wh = "WHERE";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} a.branch_no = @branch_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(brand))
            {
                sb.AppendFormat("{0} b.item_brand = @item_brand ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(season))
            {
                sb.AppendFormat("{0} b.season_no = @season_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} a.oper_date >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} a.oper_date <= @end_date ", wh);
                wh = "AND";
            }
            // Grouping by b.season_no matches the ON key t1.season_id = t2.season_no, so each
            // brand and season pair meets at most one t2 row.
            sb.Append(@"GROUP BY b.item_brand, b.season_no
) t2 ON t1.item_brand = t2.item_brand AND t1.season_id = t2.season_no ");

            return sb.ToString();
        }

        private string ItemBrandAndColor(_QueryParam param)
        {
            string brand = string.Empty;
            string color = string.Empty;
            if (param.Dim1.IdField == "item_brand")
            {
                brand = param.Dim1.Value;
                color = param.Dim2.Value;
            }
            else
            {
                brand = param.Dim2.Value;
                color = param.Dim1.Value;
            }

            string wh = "WHERE";
            StringBuilder sb = new StringBuilder();
            // t1 has no fixed WHERE here, so the brand and color filters below open one through
            // wh.
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.item_brand, a.item_brandname, b.color_id, b.color_name
FROM t_bd_item_brand a WITH(NOLOCK)
CROSS JOIN t_bd_color_code b WITH(NOLOCK)
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(brand))
            {
                sb.AppendFormat("{0} a.item_brand = @item_brand ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(color))
            {
                sb.AppendFormat("{0} b.color_id = @color_id ", wh);
                wh = "AND";
            }
            sb.Append(@") t1
LEFT JOIN (
SELECT b.item_brand, c.color_id,
SUM(CASE db_no WHEN '+' THEN a.real_qty ELSE -a.real_qty END) AS pi_qty,
SUM(CASE db_no WHEN '+' THEN a.real_qty * a.price ELSE -a.real_qty * a.price END) AS pi_amt
FROM t_im_flow a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
INNER JOIN t_bd_item_barcode c WITH(NOLOCK) ON a.item_barcode = c.item_barcode
WHERE a.trans_no IN ('PI', 'RO')
");
            // This is AND because the t2 text above ends in its own WHERE on trans_no. The t1 part
            // used its own WHERE-then-AND sequence.
            wh = "AND";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} LEFT(a.branch_no, 4) = @branch_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(brand))
            {
                sb.AppendFormat("{0} b.item_brand = @item_brand ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(color))
            {
                sb.AppendFormat("{0} c.color_id = @color_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                // Here dates are compared on the yyyy-mm-dd text of oper_date, while the brand and
                // season builder compares oper_date directly.
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) <= @end_date ", wh);
                wh = "AND";
            }

            // The GROUP BY keys match the ON keys, so each brand and color row of t1 meets at most
            // one t2 row.
            sb.Append(@"GROUP BY b.item_brand, c.color_id
) t2 ON t1.item_brand = t2.item_brand AND t1.color_id = t2.color_id ");

            return sb.ToString();
        }

        /// <summary>
        /// This follows ItemBrandAndColor with size in place of color, and size likewise comes from
        /// the barcode row c.
        /// </summary>
        private string ItemBrandAndSize(_QueryParam param)
        {
            string brand = string.Empty;
            string size = string.Empty;
            if (param.Dim1.IdField == "item_brand")
            {
                brand = param.Dim1.Value;
                size = param.Dim2.Value;
            }
            else
            {
                brand = param.Dim2.Value;
                size = param.Dim1.Value;
            }

            string wh = "WHERE";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.item_brand, a.item_brandname, b.size_id, b.size_name
FROM t_bd_item_brand a WITH(NOLOCK)
CROSS JOIN t_bd_size_code b WITH(NOLOCK)
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(brand))
            {
                sb.AppendFormat("{0} a.item_brand = @item_brand ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(size))
            {
                sb.AppendFormat("{0} b.size_id = @size_id ", wh);
                wh = "AND";
            }
            sb.Append(@") t1
LEFT JOIN (
SELECT b.item_brand, c.size_id,
SUM(CASE db_no WHEN '+' THEN a.real_qty ELSE -a.real_qty END) AS pi_qty,
SUM(CASE db_no WHEN '+' THEN a.real_qty * a.price ELSE -a.real_qty * a.price END) AS pi_amt
FROM t_im_flow a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
INNER JOIN t_bd_item_barcode c WITH(NOLOCK) ON a.item_barcode = c.item_barcode
WHERE a.trans_no IN ('PI', 'RO')
");
            wh = "AND";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} LEFT(a.branch_no, 4) = @branch_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(brand))
            {
                sb.AppendFormat("{0} b.item_brand = @item_brand ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(size))
            {
                sb.AppendFormat("{0} c.size_id = @size_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) <= @end_date ", wh);
                wh = "AND";
            }

            // A size in t2 that is absent from t_bd_size_code has no t1 row to join, so those
            // flows are not shown.
            sb.Append(@"GROUP BY b.item_brand, c.size_id
) t2 ON t1.item_brand = t2.item_brand AND t1.size_id = t2.size_id ");

            return sb.ToString();
        }

        /// <summary>
        /// Neither side involves class or brand, so t1 is the distinct years crossed with the
        /// season codes.
        /// </summary>
        private string ItemYearAndSeason(_QueryParam param)
        {
            string year = string.Empty;
            string season = string.Empty;
            if (param.Dim1.IdField == "year_no")
            {
                year = param.Dim1.Value;
                season = param.Dim2.Value;
            }
            else
            {
                year = param.Dim2.Value;
                season = param.Dim1.Value;
            }

            string wh = "WHERE";
            StringBuilder sb = new StringBuilder();
            // a is the distinct-year subquery, so year_no is already '' for items with no year.
            // With dim1 season, the placeholders give season_id, season_name, year_no and year_no.
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.year_no, b.season_id, b.season_name
FROM (SELECT DISTINCT ISNULL(year_no, '') AS year_no FROM t_bd_item_info WITH(NOLOCK)) a
CROSS JOIN t_bd_season_code b WITH(NOLOCK)
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(year))
            {
                // a here is the distinct-year subquery, whose year_no is already ISNULL-ed. The
                // extra ISNULL has no effect but keeps the form used elsewhere.
                sb.AppendFormat("{0} ISNULL(a.year_no, '') = @year_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(season))
            {
                sb.AppendFormat("{0} b.season_id = @season_id ", wh);
                wh = "AND";
            }
            sb.Append(@") t1
LEFT JOIN (
SELECT ISNULL(b.year_no, '') AS year_no, b.season_no,
SUM(a.pi_qty) AS pi_qty, SUM(pi_amt) AS pi_amt
FROM t_da_jxc_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            wh = "WHERE";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} a.branch_no = @branch_no ", wh);
                wh = "AND";
            }
            // t2 compares ISNULL(b.year_no, ''), so a "[NULL]" filter sent as '' selects items
            // that have no year.
            if (!string.IsNullOrEmpty(year))
            {
                sb.AppendFormat("{0} ISNULL(b.year_no, '') = @year_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(season))
            {
                sb.AppendFormat("{0} b.season_no = @season_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} a.oper_date >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} a.oper_date <= @end_date ", wh);
                wh = "AND";
            }
            // The GROUP BY and ON keys are the same expressions as the select list, so one t1 row
            // meets at most one t2 row.
            sb.Append(@"GROUP BY ISNULL(b.year_no, ''), b.season_no
) t2 ON t1.year_no = t2.year_no AND t1.season_id = t2.season_no ");

            return sb.ToString();
        }

        /// <summary>
        /// Years come from the item and colors from the barcode, so t2 joins both item_info and
        /// item_barcode to the flow rows.
        /// </summary>
        private string ItemYearAndColor(_QueryParam param)
        {
            string year = string.Empty;
            string color = string.Empty;
            if (param.Dim1.IdField == "year_no")
            {
                year = param.Dim1.Value;
                color = param.Dim2.Value;
            }
            else
            {
                year = param.Dim2.Value;
                color = param.Dim1.Value;
            }

            string wh = "WHERE";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.year_no, b.color_id, b.color_name
FROM (SELECT DISTINCT ISNULL(year_no, '') AS year_no FROM t_bd_item_info WITH(NOLOCK)) a
CROSS JOIN t_bd_color_code b WITH(NOLOCK)
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(year))
            {
                sb.AppendFormat("{0} ISNULL(a.year_no, '') = @year_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(color))
            {
                sb.AppendFormat("{0} b.color_id = @color_id ", wh);
                wh = "AND";
            }
            sb.Append(@") t1
LEFT JOIN (
SELECT ISNULL(b.year_no, '') AS year_no, c.color_id,
SUM(CASE db_no WHEN '+' THEN a.real_qty ELSE -a.real_qty END) AS pi_qty,
SUM(CASE db_no WHEN '+' THEN a.real_qty * a.price ELSE -a.real_qty * a.price END) AS pi_amt
FROM t_im_flow a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
INNER JOIN t_bd_item_barcode c WITH(NOLOCK) ON a.item_barcode = c.item_barcode
WHERE a.trans_no IN ('PI', 'RO')
");
            wh = "AND";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} LEFT(a.branch_no, 4) = @branch_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(year))
            {
                // The year test uses ISNULL, so a "[NULL]" filter sent as '' matches flows of
                // items with no year.
                sb.AppendFormat("{0} ISNULL(b.year_no, '') = @year_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(color))
            {
                sb.AppendFormat("{0} c.color_id = @color_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) <= @end_date ", wh);
                wh = "AND";
            }

            // NULL years group into '' and meet t1's '' row from the distinct-year subquery.
            sb.Append(@"GROUP BY ISNULL(b.year_no, ''), c.color_id
) t2 ON t1.year_no = t2.year_no AND t1.color_id = t2.color_id ");

            return sb.ToString();
        }

        /// <summary>
        /// This follows ItemYearAndColor with size in place of color, and both values are read from
        /// the item and the barcode as there.
        /// </summary>
        private string ItemYearAndSize(_QueryParam param)
        {
            string year = string.Empty;
            string size = string.Empty;
            if (param.Dim1.IdField == "year_no")
            {
                year = param.Dim1.Value;
                size = param.Dim2.Value;
            }
            else
            {
                year = param.Dim2.Value;
                size = param.Dim1.Value;
            }

            string wh = "WHERE";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.year_no, b.size_id, b.size_name
FROM (SELECT DISTINCT ISNULL(year_no, '') AS year_no FROM t_bd_item_info WITH(NOLOCK)) a
CROSS JOIN t_bd_size_code b WITH(NOLOCK)
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(year))
            {
                sb.AppendFormat("{0} ISNULL(a.year_no, '') = @year_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(size))
            {
                sb.AppendFormat("{0} b.size_id = @size_id ", wh);
                wh = "AND";
            }
            sb.Append(@") t1
LEFT JOIN (
SELECT ISNULL(b.year_no, '') AS year_no, c.size_id,
SUM(CASE db_no WHEN '+' THEN a.real_qty ELSE -a.real_qty END) AS pi_qty,
SUM(CASE db_no WHEN '+' THEN a.real_qty * a.price ELSE -a.real_qty * a.price END) AS pi_amt
FROM t_im_flow a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
INNER JOIN t_bd_item_barcode c WITH(NOLOCK) ON a.item_barcode = c.item_barcode
WHERE a.trans_no IN ('PI', 'RO')
");
            wh = "AND";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} LEFT(a.branch_no, 4) = @branch_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(year))
            {
                // As in the other year builders, ISNULL here lines up with the grouping key, so
                // filtering and grouping treat a missing year the same way.
                sb.AppendFormat("{0} ISNULL(b.year_no, '') = @year_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(size))
            {
                sb.AppendFormat("{0} c.size_id = @size_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) <= @end_date ", wh);
                wh = "AND";
            }

            sb.Append(@"GROUP BY ISNULL(b.year_no, ''), c.size_id
) t2 ON t1.year_no = t2.year_no AND t1.size_id = t2.size_id ");

            return sb.ToString();
        }

        /// <summary>
        /// t_bd_item_info is joined because season_no is stored on the item while color is stored
        /// on the barcode.
        /// </summary>
        private string ItemSeasonAndColor(_QueryParam param)
        {
            string season = string.Empty;
            string color = string.Empty;
            if (param.Dim1.IdField == "season_id")
            {
                season = param.Dim1.Value;
                color = param.Dim2.Value;
            }
            else
            {
                season = param.Dim2.Value;
                color = param.Dim1.Value;
            }

            string wh = "WHERE";
            StringBuilder sb = new StringBuilder();
            // t1 is the season codes crossed with the color codes, and its season_id and color_id
            // are the join keys to t2.
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.season_id, a.season_name, b.color_id, b.color_name
FROM t_bd_season_code a WITH(NOLOCK)
CROSS JOIN t_bd_color_code b WITH(NOLOCK)
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(season))
            {
                sb.AppendFormat("{0} a.season_id = @season_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(color))
            {
                sb.AppendFormat("{0} b.color_id = @color_id ", wh);
                wh = "AND";
            }
            sb.Append(@") t1
LEFT JOIN (
SELECT b.season_no, c.color_id,
SUM(CASE db_no WHEN '+' THEN a.real_qty ELSE -a.real_qty END) AS pi_qty,
SUM(CASE db_no WHEN '+' THEN a.real_qty * a.price ELSE -a.real_qty * a.price END) AS pi_amt
FROM t_im_flow a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
INNER JOIN t_bd_item_barcode c WITH(NOLOCK) ON a.item_barcode = c.item_barcode
WHERE a.trans_no IN ('PI', 'RO')
");
            wh = "AND";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} LEFT(a.branch_no, 4) = @branch_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(season))
            {
                // The @season_id parameter is compared with the item's season_no, as in the other
                // season builders.
                sb.AppendFormat("{0} b.season_no = @season_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(color))
            {
                sb.AppendFormat("{0} c.color_id = @color_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) <= @end_date ", wh);
                wh = "AND";
            }

            // A flow counts here only if its item's season_no and its barcode's color_id both
            // appear in the master tables that form t1.
            sb.Append(@"GROUP BY b.season_no, c.color_id
) t2 ON t1.season_id = t2.season_no AND t1.color_id = t2.color_id ");

            return sb.ToString();
        }

        /// <summary>
        /// This follows ItemSeasonAndColor with size in place of color, and season comes from the
        /// item and size from the barcode.
        /// </summary>
        private string ItemSeasonAndSize(_QueryParam param)
        {
            string season = string.Empty;
            string size = string.Empty;
            if (param.Dim1.IdField == "season_id")
            {
                season = param.Dim1.Value;
                size = param.Dim2.Value;
            }
            else
            {
                season = param.Dim2.Value;
                size = param.Dim1.Value;
            }

            string wh = "WHERE";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.season_id, a.season_name, b.size_id, b.size_name
FROM t_bd_season_code a WITH(NOLOCK)
CROSS JOIN t_bd_size_code b WITH(NOLOCK)
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(season))
            {
                sb.AppendFormat("{0} a.season_id = @season_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(size))
            {
                sb.AppendFormat("{0} b.size_id = @size_id ", wh);
                wh = "AND";
            }
            sb.Append(@") t1
LEFT JOIN (
SELECT b.season_no, c.size_id,
SUM(CASE db_no WHEN '+' THEN a.real_qty ELSE -a.real_qty END) AS pi_qty,
SUM(CASE db_no WHEN '+' THEN a.real_qty * a.price ELSE -a.real_qty * a.price END) AS pi_amt
FROM t_im_flow a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
INNER JOIN t_bd_item_barcode c WITH(NOLOCK) ON a.item_barcode = c.item_barcode
WHERE a.trans_no IN ('PI', 'RO')
");
            wh = "AND";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} LEFT(a.branch_no, 4) = @branch_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(season))
            {
                sb.AppendFormat("{0} b.season_no = @season_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(size))
            {
                sb.AppendFormat("{0} c.size_id = @size_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) <= @end_date ", wh);
                wh = "AND";
            }

            // The GROUP BY and ON keys match, so each season and size pair meets at most one t2
            // row.
            sb.Append(@"GROUP BY b.season_no, c.size_id
) t2 ON t1.season_id = t2.season_no AND t1.size_id = t2.size_id ");

            return sb.ToString();
        }

        /// <summary>
        /// Both dimensions are barcode attributes, so t2 does not join the item table.
        /// </summary>
        private string ItemColorAndSize(_QueryParam param)
        {
            string color = string.Empty;
            string size = string.Empty;
            if (param.Dim1.IdField == "color_id")
            {
                color = param.Dim1.Value;
                size = param.Dim2.Value;
            }
            else
            {
                color = param.Dim2.Value;
                size = param.Dim1.Value;
            }

            string wh = "WHERE";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"SELECT t1.{0} AS id_1, t1.{1} AS name_1, t1.{2} AS id_2, t1.{3} AS name_2,
ISNULL(t2.pi_qty, 0) AS pi_qty, ISNULL(t2.pi_amt, 0) AS pi_amt
FROM (
SELECT a.color_id, a.color_name, b.size_id, b.size_name
FROM t_bd_color_code a WITH(NOLOCK)
CROSS JOIN t_bd_size_code b WITH(NOLOCK)
", param.Dim1.IdField, param.Dim1.NameField, param.Dim2.IdField, param.Dim2.NameField);
            if (!string.IsNullOrEmpty(color))
            {
                sb.AppendFormat("{0} a.color_id = @color_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(size))
            {
                sb.AppendFormat("{0} b.size_id = @size_id ", wh);
                wh = "AND";
            }
            // Only the flow and barcode tables are joined. The barcode table is aliased b here,
            // not c as in the other flow builders, so every column reference below uses b.
            sb.Append(@") t1
LEFT JOIN (
SELECT b.color_id, b.size_id,
SUM(CASE db_no WHEN '+' THEN a.real_qty ELSE -a.real_qty END) AS pi_qty,
SUM(CASE db_no WHEN '+' THEN a.real_qty * a.price ELSE -a.real_qty * a.price END) AS pi_amt
FROM t_im_flow a WITH(NOLOCK)
INNER JOIN t_bd_item_barcode b WITH(NOLOCK) ON a.item_barcode = b.item_barcode
WHERE a.trans_no IN ('PI', 'RO')
");
            wh = "AND";
            if (!string.IsNullOrEmpty(param.BranchNo))
            {
                sb.AppendFormat("{0} LEFT(a.branch_no, 4) = @branch_no ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(color))
            {
                sb.AppendFormat("{0} b.color_id = @color_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(size))
            {
                sb.AppendFormat("{0} b.size_id = @size_id ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.BeginDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) >= @begin_date ", wh);
                wh = "AND";
            }
            if (!string.IsNullOrEmpty(param.EndDate))
            {
                sb.AppendFormat("{0} CONVERT(CHAR(10), a.oper_date, 120) <= @end_date ", wh);
                wh = "AND";
            }

            // Each barcode row has one color and one size, so each flow row adds to exactly one t2
            // group.
            sb.Append(@"GROUP BY b.color_id, b.size_id
) t2 ON t1.color_id = t2.color_id AND t1.size_id = t2.size_id ");

            return sb.ToString();
        }

        #region<类:查询参数>

        /// <summary>
        /// 查询参数
        /// </summary>
        private class _QueryParam
        {
            /// <summary>
            /// This is a shared, static catalogue of the six dimensions: the request id, the id
            /// column and the name column. It is never modified after the static constructor runs.
            /// </summary>
            private static List<_Dimension> _list;

            /// <summary>
            /// The static constructor runs once, before the class is first used, so the catalogue
            /// exists before any Add call searches it.
            /// </summary>
            static _QueryParam()
            {
                // Lookups match by Id, so the order of the entries does not affect them. The year
                // entry uses year_no for both id and name because no year table is read.
                _list = new List<_Dimension>()
                {
                    new _Dimension("cls", "item_clsno", "item_clsname"),
                    new _Dimension("brand", "item_brand", "item_brandname"),
                    new _Dimension("year", "year_no", "year_no"),
                    new _Dimension("season", "season_id", "season_name"),
                    new _Dimension("color", "color_id", "color_name"),
                    new _Dimension("size", "size_id", "size_name"),
                };
            }

            /// <summary>
            /// Set by Add from the dim1 id. It decides which t1 columns fill id_1 and name_1, and
            /// it stays null if the id is unknown.
            /// </summary>
            public _Dimension Dim1
            {
                get;
                set;
            }

            /// <summary>
            /// Set by Add from the dim2 id. It decides which t1 columns fill id_2 and name_2.
            /// </summary>
            public _Dimension Dim2
            {
                get;
                set;
            }

            /// <summary>
            /// This is the trimmed branch_no condition, and it is null when the key is absent.
            /// </summary>
            public string BranchNo
            {
                get;
                set;
            }

            /// <summary>
            /// Holds the trimmed raw string. The builders test only whether it is empty, and
            /// GetParams decides whether it parses.
            /// </summary>
            public string BeginDate
            {
                get;
                set;
            }

            /// <summary>
            /// Treated like BeginDate, and each bound is written into the SQL on its own.
            /// </summary>
            public string EndDate
            {
                get;
                set;
            }

            #region<方法>
            /// <summary>
            /// Entries are copied from the catalogue before Value is set, so per-request values
            /// never land on the shared static list.
            /// </summary>
            public void Add(string id1, string value1, string id2, string value2)
            {
                // An id is compared by exact, case-sensitive string equality. No match leaves Dim1
                // unchanged, so it stays null on a new instance.
                _Dimension find = _list.Find(delegate(_Dimension d)
                {
                    // Find returns the first entry with a matching Id, or null. The catalogue
                    // holds one entry per id, so at most one can match.
                    return d.Id == id1;
                });
                if (find != null)
                {
                    Dim1 = new _Dimension(find.Id, find.IdField, find.NameField);
                    Dim1.Value = value1;
                }

                // find is reused for the second lookup. If dim1 and dim2 name the same id, Dim1
                // and Dim2 become two separate copies of the same entry.
                find = _list.Find(delegate(_Dimension d)
                {
                    return d.Id == id2;
                });
                if (find != null)
                {
                    Dim2 = new _Dimension(find.Id, find.IdField, find.NameField);
                    Dim2.Value = value2;
                }
            }

            /// <summary>
            /// Returns true for the pair in either order. Dim1 and Dim2 must both be set before
            /// this is called.
            /// </summary>
            public bool ContainsId(string id1, string id2)
            {
                // Example: Dim1 brand and Dim2 cls, tested with ContainsId("cls", "brand"), fail
                // this first test and pass the second.
                if (Dim1.Id == id1 && Dim2.Id == id2)
                {
                    return true;
                }
                else if (Dim1.Id == id2 && Dim2.Id == id1)
                {
                    return true;
                }
                else
                {
                    // Returned when the pair differs, which includes Dim1 and Dim2 being the same
                    // dimension, because every call passes two different ids.
                    return false;
                }
            }
            #endregion

            /// <summary>
            /// 维度
            /// </summary>
            public class _Dimension
            {
                /// <summary>
                /// The request-side name such as "cls" or "brand", which Add compares with dim1 and
                /// dim2 and ContainsId compares with its arguments.
                /// </summary>
                public string Id
                {
                    get;
                    set;
                }

                /// <summary>
                /// The t1 column read for id_1 or id_2, and also the parameter name without the @
                /// that GetParams creates.
                /// </summary>
                public string IdField
                {
                    get;
                    set;
                }

                /// <summary>
                /// The t1 column read for name_1 or name_2, which for year is the same column as
                /// IdField.
                /// </summary>
                public string NameField
                {
                    get;
                    set;
                }

                /// <summary>
                /// Value is the trimmed filter value. Empty means no filter, and "[NULL]" means the
                /// empty id.
                /// </summary>
                public string Value
                {
                    get;
                    set;
                }

                /// <summary>
                /// Value is left null here, and Add sets it straight after copying the entry.
                /// </summary>
                public _Dimension(string id, string idField, string nameField)
                {
                    Id = id;
                    IdField = idField;
                    NameField = nameField;
                }
            }
        }

        #endregion
        #endregion
    }
}
