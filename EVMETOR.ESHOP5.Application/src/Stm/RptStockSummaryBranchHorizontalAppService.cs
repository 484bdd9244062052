/*
 * Builds and runs a stock report that lists each item once, with one column per branch, where a
 * branch is the first four characters of a stock row's branch number. GetDynamicSqlString produces
 * the SQL for both the detail rows and the one-row total. It uses GetGrantBranchInfo to decide
 * which branch columns the operator may see. GetParams supplies the values for its @ placeholders,
 * so both must get the same conditions for the names to line up. DynamicQuery pages the detail
 * rows, CreateDynamicReportSum fetches the totals, and Export combines them into an Excel file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockSummaryBranchHorizontalAppService : BaseReportAppService<BaseReportDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return string.Empty;
        }

        /// <summary>
        /// Builds the pivot query in three stages: an inner aggregate of stock per item and
        /// four-character branch prefix, a PIVOT that turns those prefixes into columns, and an
        /// outer select that joins item and season data. The text keeps the {0} and {1}
        /// placeholders until the end, where they receive the per-branch column list and the
        /// total_qty expression. With isSum true, the outer select collapses everything into one
        /// row with level 0 and the item count in total; otherwise it returns one row per item.
        /// </summary>
        protected string GetDynamicSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, bool isSum)
        {
            var sb = new StringBuilder();
            if (isSum)
            {
                // The {0} and {1} written here survive the later AppendFormat calls, which format
                // only their own arguments, and are filled by the final string.Format.
                sb.Append("SELECT 0 AS level, COUNT(1) AS total, {0}, SUM({1}) AS total_qty ");
            }
            else
            {
                sb.Append("SELECT a.item_no, b.item_subno, b.item_name, b.unit_no, b.item_size, b.year_no, c.season_name,\r\n" +
                          "b.price, b.sale_price, b.vip_price, b.item_picture,\r\n" +
                          "{0}, {1} AS total_qty\r\n");
            }
            // Grouping by LEFT(branch_no, 4) merges every stock location that shares a
            // four-character prefix into one branch; the branch price join uses the same prefix,
            // so the sale_flag filter reads the price row of that merged branch.
            sb.Append("FROM (\r\n" +
                      "  SELECT a.item_no, LEFT(a.branch_no, 4) AS branch_no, SUM(a.stock_qty) AS stock_qty\r\n" +
                      "  FROM t_im_branch_stock a WITH(NOLOCK)\r\n" +
                      "  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\n" +
                      "  LEFT JOIN t_pc_branch_price c WITH(NOLOCK) ON a.item_no = c.item_no AND LEFT(a.branch_no, 4) = c.branch_no\r\n");

            bool isNullStock = false;
            // Every clause starts with "AND " so that its first three characters can be cut off
            // later; the text "[NULL]" replaces the whole buffer when the query must return
            // nothing.
            StringBuilder sbWhere = new StringBuilder();
            // Each text condition is added only when its key exists and the trimmed value is
            // non-empty, the same test GetParams uses, so every @ name written here gets a
            // matching parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty((conditions["branch_no"].ToObject<string>().Trim())))
            {
                sbWhere.Append("AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty((conditions["item_no"].ToObject<string>().Trim())))
            {
                sbWhere.Append("AND a.item_no LIKE @item_no ");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty((conditions["item_subno"].ToObject<string>().Trim())))
            {
                sbWhere.Append("AND b.item_subno LIKE @item_subno ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty((conditions["item_clsno"].ToObject<string>().Trim())))
            {
                sbWhere.Append("AND b.item_clsno LIKE @item_clsno ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty((conditions["item_brand"].ToObject<string>().Trim())))
            {
                sbWhere.Append("AND b.item_brand LIKE @item_brand ");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty((conditions["supcust_no"].ToObject<string>().Trim())))
            {
                sbWhere.Append("AND b.main_supcust LIKE @supcust_no ");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty((conditions["year_no"].ToObject<string>().Trim())))
            {
                sbWhere.Append("AND b.year_no = @year_no ");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty((conditions["season_id"].ToObject<string>().Trim())))
            {
                sbWhere.Append("AND b.season_no = @season_id ");
            }
            // This filters individual stock rows before grouping, so a branch whose remaining rows
            // net to zero can still show a zero total.
            if (conditions.ContainsKey("valid_stock") && conditions["valid_stock"].ToString().Trim() == "1")
            {
                sbWhere.Append("AND a.stock_qty <> 0 ");
            }
            string saleFlag = string.Empty;
            if (conditions.ContainsKey("sale_flag"))
            {
                saleFlag = conditions["sale_flag"].ToString().Trim();
                // Only "0" to "3" are kept; any other non-empty value is dropped, and no sale flag
                // filter is applied.
                if (saleFlag.Length > 0 && saleFlag != "0"
                    && saleFlag != "1"
                    && saleFlag != "2"
                    && saleFlag != "3")
                    saleFlag = string.Empty;
            }
            string isObsolete;
            if (conditions.ContainsKey("obsolete_item"))
            {
                isObsolete = conditions["obsolete_item"].ToString().Trim();
                // When obsolete_item is present with any value other than "1", a sale flag of "2"
                // becomes the "null" marker, which empties the report. For example, sale_flag "2"
                // with obsolete_item "0" yields no rows, while sale_flag "2" with no obsolete_item
                // key filters on c.sale_flag = '2'.
                if (isObsolete != "1" && saleFlag == "2")
                    saleFlag = "null";
            }

            if (!string.IsNullOrEmpty(saleFlag))
            {
                if (saleFlag == "null")
                {
                    isNullStock = true;
                    sbWhere.Clear();
                    sbWhere.Append("[NULL]");
                }
                else
                {
                    // The value is written into the text, not passed as a parameter; the check
                    // above limits it to one digit from 0 to 3.
                    sbWhere.AppendFormat("AND c.sale_flag = '{0}' ", saleFlag);
                }
            }

            List<t_bd_branch_info> operBranchList = new List<t_bd_branch_info>();
            if (isNullStock == false)
            {
                // The branch lookup is skipped once the result is already known to be empty.
                operBranchList = GetGrantBranchInfo(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                if (operBranchList.Count > 0)
                {
                    sbWhere.AppendFormat("AND LEFT(a.branch_no, 4) IN ({0}) ", string.Join(",",
                        operBranchList.Select(b => string.Format("'{0}'", b.branch_no))));
                    SetItemGrant(currentOperId, sbWhere);
                }
                else
                {
                    // When no branch is visible the operator sees nothing, so the same
                    // empty-result marker is used.
                    isNullStock = true;
                    sbWhere.Clear();
                    sbWhere.Append("[NULL]");
                }
            }

            // PIVOT needs at least one column in its IN list, so a placeholder column [0000] is
            // added whenever no real branch remains; every path that reaches here with an empty
            // list has written the [NULL] marker, so the column holds no data.
            if (operBranchList.Count == 0)
            {
                var newElem = new t_bd_branch_info();
                newElem.branch_no = "0000";
                operBranchList.Add(newElem);
            }

            var strWhere = sbWhere.ToString();
            if (strWhere.Length > 0)
            {
                if (strWhere == "[NULL]")
                {
                    sb.Append("WHERE 1 = 2 ");
                }
                else
                {
                    // Substring(3) removes the leading "AND" of the first clause; for example,
                    // "AND a.item_no LIKE @item_no " becomes "WHERE  a.item_no LIKE @item_no ".
                    sb.AppendFormat("WHERE {0}", strWhere.Substring(3));
                }
            }

            // The branch list becomes bracketed column names, so branches 0001 and 0002 give "IN
            // ([0001],[0002])"; the outer joins read item details again because the pivot keeps
            // only item_no and the branch columns.
            sb.AppendFormat("GROUP BY a.item_no, LEFT(a.branch_no, 4)\r\n" + //分店
                            ") t\r\nPIVOT (SUM(stock_qty) FOR branch_no IN ({0})\r\n" +
                            ") a\r\n" +
                            "INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\n" +
                            "LEFT JOIN t_bd_season_code c WITH(NOLOCK) ON b.season_no = c.season_id\r\n",
                string.Join(",", operBranchList.Select(b => string.Format("[{0}]", b.branch_no))));

            var strAggregate = string.Empty;
            // With branches 0001 and 0002, strSum is "ISNULL([0001], 0)+ISNULL([0002], 0)"; ISNULL
            // turns a branch with no stock for an item into 0, so the addition does not yield
            // NULL.
            var strSum = string.Join("+", operBranchList.Select(b => string.Format("ISNULL([{0}], 0)", b.branch_no)));
            if (isSum)
            {
                // The sum form wraps each column in SUM, giving "SUM(ISNULL([0001], 0)) AS
                // [0001]", and total_qty becomes SUM of strSum, so the single row carries the
                // totals per branch and overall.
                strAggregate = string.Join(",", operBranchList.Select(b => string.Format("SUM(ISNULL([{0}], 0)) AS [{0}]",
                    b.branch_no)));
            }
            else
            {
                strAggregate = string.Join(",", operBranchList.Select(b => string.Format("ISNULL([{0}], 0) AS [{0}]",
                    b.branch_no)));
            }

            return string.Format(sb.ToString(), strAggregate, strSum);
        }

        /// <summary>
        /// Returns the branch prefixes that appear in stock and that the operator may see, each
        /// with its name. An operator with neither stock right gets an empty list. Operator "1001"
        /// and super-granted operators are not limited to a granted list, so every prefix in the
        /// stock table passes on to the right checks below.
        /// </summary>
        public List<t_bd_branch_info> GetGrantBranchInfo(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var result = new List<t_bd_branch_info>();
            bool hasStockRight = GrantSrv.HasStockRight(currentOperId);
            bool hasOtherStockRight = GrantSrv.HasOtherStockRight(currentOperId);
            if (!hasStockRight && !hasOtherStockRight)
            {
                return result;
            }
            var lsBrachNo = new List<string>();
            if (currentOperId != "1001")
            {
                bool isSuper = GrantSrv.SuperGrant_flag(currentOperId);
                if (!isSuper)
                {
                    // When the Look_Other_Stock setting is "1", the granted branch list is fetched
                    // with an empty operator id instead of the current one.
                    string lookOtherStockOn = SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0");
                    bool isLookOther = lookOtherStockOn == "1";
                    string operGrantFilter = isLookOther ? string.Empty : currentOperId;
                    lsBrachNo = GetGrantBranchList(operGrantFilter, currentBranchNo, isAreaLogin, currentAreaNo);
                    if (isLookOther && currentBranchNo != "0000")
                    {
                        //开了查看其它分店的库存，总部也会列出来，要去掉（暂时按约定写死吧）
                        lsBrachNo.Remove("0000");
                    }
                    // A limited operator with no granted branches returns here, so the unfiltered
                    // query below runs only for unlimited operators.
                    if (lsBrachNo == null || lsBrachNo.Count == 0)
                    {
                        return result;
                    }
                }
            }

            var sb = new StringBuilder();
            // The inner DISTINCT collapses stock rows to four-character prefixes; the LEFT JOIN
            // keeps prefixes with no branch_info row, and their name is read as an empty string
            // from DBNull.
            sb.Append("SELECT a.branch_no, b.branch_name\r\n" +
                "FROM (\r\n" +
                " SELECT DISTINCT LEFT(branch_no, 4) AS branch_no\r\n" +
                " FROM t_im_branch_stock WITH(NOLOCK)\r\n");
            if (lsBrachNo.Count > 0)
            {
                sb.AppendFormat("WHERE LEFT(branch_no, 4) IN ({0}) ",
                    string.Join(",", lsBrachNo.Select(b => string.Format("'{0}'", b))));
            }
            sb.Append(") a\r\n" +
                      "LEFT JOIN t_bd_branch_info b WITH(NOLOCK) ON a.branch_no = b.branch_no");
            using (DataTable dt = Repository.Database.SqlQueryForDatatable(sb.ToString(), CommandType.Text, new SqlParameter[0]))
            {
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        t_bd_branch_info elem;
                        foreach (DataRow dr in dt.Rows)
                        {
                            elem = new t_bd_branch_info();
                            elem.branch_no = dr["branch_no"].ToString().Trim();
                            elem.branch_name = dr["branch_name"].ToString().Trim();
                            result.Add(elem);
                        }
                    }
                }
            }

            if (result.Count == 0)
            {
                return result;
            }

            // Without the own-stock right the current branch is dropped, and without the
            // other-stock right only the current branch is kept; for example, current branch
            // "0003" with only the own-stock right leaves just "0003", if it has stock rows.
            if (!hasStockRight)
            {
                result.RemoveAll(b => { return b.branch_no == currentBranchNo; });
            }

            if (!hasOtherStockRight)
            {
                result.RemoveAll(b => { return b.branch_no != currentBranchNo; });
            }

            return result;
        }

        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

        /// <summary>
        /// Builds the values for the @ names that GetDynamicSqlString writes. Branch, category and
        /// brand match as prefixes ("01" becomes "01%"), item number, sub-number and supplier match
        /// anywhere ("%01%"), and year and season must match exactly.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            string strTemp = string.Empty;
            var parms = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no"))
            {
                strTemp = conditions["branch_no"].ToObject<string>().Trim();
                if (strTemp.Length > 0)
                {
                    parms.Add(new SqlParameter("@branch_no", strTemp + "%"));
                }
            }

            if (conditions.ContainsKey("item_no"))
            {
                strTemp = conditions["item_no"].ToObject<string>().Trim();
                if (strTemp.Length > 0)
                {
                    parms.Add(new SqlParameter("@item_no", "%" + strTemp + "%"));
                }
            }

            if (conditions.ContainsKey("item_subno"))
            {
                strTemp = conditions["item_subno"].ToObject<string>().Trim();
                if (strTemp.Length > 0)
                {
                    parms.Add(new SqlParameter("@item_subno", "%" + strTemp + "%"));
                }
            }

            if (conditions.ContainsKey("item_clsno"))
            {
                strTemp = conditions["item_clsno"].ToObject<string>().Trim();
                if (strTemp.Length > 0)
                {
                    parms.Add(new SqlParameter("@item_clsno", strTemp + "%"));
                }
            }

            if (conditions.ContainsKey("item_brand"))
            {
                strTemp = conditions["item_brand"].ToObject<string>().Trim();
                if (strTemp.Length > 0)
                {
                    parms.Add(new SqlParameter("@item_brand", strTemp + "%"));
                }
            }

            if (conditions.ContainsKey("supcust_no"))
            {
                strTemp = conditions["supcust_no"].ToObject<string>().Trim();
                if (strTemp.Length > 0)
                {
                    parms.Add(new SqlParameter("@supcust_no", "%" + strTemp + "%"));
                }
            }

            if (conditions.ContainsKey("year_no"))
            {
                strTemp = conditions["year_no"].ToObject<string>().Trim();
                if (strTemp.Length > 0)
                {
                    parms.Add(new SqlParameter("@year_no", strTemp));
                }
            }

            if (conditions.ContainsKey("season_id"))
            {
                strTemp = conditions["season_id"].ToObject<string>().Trim();
                if (strTemp.Length > 0)
                {
                    parms.Add(new SqlParameter("@season_id", strTemp));
                }
            }

            return parms;
        }

        /// <summary>
        /// Runs the isSum form of the query, an aggregate with no GROUP BY that gives a single row;
        /// total is the number of pivoted item rows, and row keeps every column, including the
        /// per-branch sums and total_qty, for use as a footer.
        /// </summary>
        public ReportDynamicSumDTO<dynamic> CreateDynamicReportSum(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sum = new ReportDynamicSumDTO<dynamic>();
            var sql = GetDynamicSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, true);
            var parms = GetParams(conditions, null);
            using (DataTable dt = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text, parms.ToArray()))
            {
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        sum.total = SIConverter.TryInt(dt.Rows[0]["total"]);
                        sum.row = dt.Rows[0].ToDynamicObject();
                    }
                }
            }
            sum.time = DateTime.Now;
            return sum;
        }

        /// <summary>
        /// Pages the detail rows by wrapping the query in CTEs and numbering the rows with
        /// ROW_NUMBER in the requested order. Positions start at 1 and both bounds are inclusive,
        /// so begin 21 and end 40 give "WHERE rn &gt;= 21 AND rn &lt;= 40"; passing neither returns
        /// every row.
        /// </summary>
        public List<dynamic> DynamicQuery(int? beginPosition, int? endPosition,
            string sort, bool asc, Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Doubling ] keeps the sort name inside the [ ] identifier written below; with no sort
            // given, rows are ordered by item_no.
            sort = string.IsNullOrEmpty(sort) ? "item_no" : sort.Replace("]", "]]");
            string sortRule = asc ? "ASC" : "DESC";
            string sql = GetDynamicSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, false);
            var sb = new StringBuilder();
            sb.AppendFormat("SET ARITHABORT ON;\r\n" +
                "WITH t1 AS (\r\n" +
                "{0}" +
                "),\r\n" +
                "t2 AS (\r\n" +
                "SELECT ROW_NUMBER() OVER(ORDER BY [{1}] {2}) AS rn, *\r\n" +
                "FROM t1\r\n" +
                ")\r\n" +
                "SELECT * FROM t2\r\n", sql, sort, sortRule);
            // conWhere switches to AND after the first bound, so a request with only an end
            // position still starts with WHERE.
            var conWhere = "WHERE";
            if (beginPosition.HasValue)
            {
                sb.AppendFormat("{0} rn >= {1} ", conWhere, beginPosition.Value);
                conWhere = "AND";
            }
            if (endPosition.HasValue)
            {
                sb.AppendFormat("{0} rn <= {1} ", conWhere, endPosition.Value);
            }
            // ARITHABORT is switched on for this batch and switched off again at its end.
            sb.Append("; SET ARITHABORT OFF;");

            var list = new List<dynamic>();
            var parms = GetParams(conditions, null);
            using (DataTable dt = Repository.Database.SqlQueryForDatatable(sb.ToString(), CommandType.Text, parms.ToArray()))
            {
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            list.Add(dr.ToDynamicObject());
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Fetches all rows with no paging, appends the given sum row so it comes last, and writes
        /// the workbook through createExcel, returning its path in filePath. An empty result sets
        /// error and returns false; any exception is caught, its message goes into error, and false
        /// is returned.
        /// </summary>
        public bool Export(string sort, bool asc, ReportDynamicSumDTO<dynamic> sum, List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo,
            ref string filePath, ref string error)
        {
            try
            {
                var rows = DynamicQuery(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                if (rows.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                if (sum != null && sum.row != null)
                {
                    rows.Add(sum.row);
                }
                var columnFormatter = CreateExcelColumnFormatterDic();
                var columnStyle = CreateExcelColumnStyleDic();
                filePath = createExcel(rows, columns, columnFormatter, columnStyle, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns true when the operator holds either the cost price right or the sale price
        /// right.
        /// </summary>
        public bool GetPriceGrant(string operId)
        {
            OperGrantService operService = new OperGrantService();
            List<PriceGrantType> lsrights = operService.GetPriceRights(operId);
            if (lsrights.Contains(PriceGrantType.CostPrice))
            {
                //进价权限
                return true;
            }
            if (lsrights.Contains(PriceGrantType.SalePrice))
            {
                //售价权限
                return true;
            }

            return false;
        }
    }
}
