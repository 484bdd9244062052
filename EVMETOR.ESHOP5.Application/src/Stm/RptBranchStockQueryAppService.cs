/*
 * Builds the SQL for a branch stock report that sums barcode stock per item, barcode and
 * four-character branch prefix, then joins item, branch, code-name, price and in-transit data onto
 * each grouped row. GetSqlString assembles the text in three pieces: the grouped inner query with
 * its optional filters and operator grants, the outer joins, and a transit subquery covering a
 * configurable number of days. GetParams supplies the SqlParameter values for the same
 * placeholders, so a filter added to one method must be added to the other under the same
 * condition. GetGrantBranchNos decides whether branch access yields no rows, an explicit branch
 * list, or no branch limit.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Plugs into BaseReportAppService by overriding the SQL text, summary columns, default sort
    /// and parameters; the outer select's column aliases match the property names of
    /// RptBranchStockQueryDTO and the columns summed in GetSumSqlString.
    /// </summary>
    public class RptBranchStockQueryAppService : BaseReportAppService<RptBranchStockQueryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();

            // Amounts are unit price times grouped stock; pc comes from a LEFT JOIN, so a branch
            // with no price row yields NULL prices and amounts. notax_amt divides the cost amount
            // by one plus purchase_tax, e.g. cost 10, qty 5, tax 0.13 gives 50 / 1.13 ≈ 44.25, and
            // a NULL tax counts as 0. sum_stock_qty adds transit to on-hand stock, with missing
            // transit treated as 0.
            sb.Append("SELECT a.item_no, a.item_barcode, a.branch_no, a.stock_qty,\r\n" +
                "b.item_subno, b.item_name, b.item_subname, b.item_clsno, b.item_brand, b.unit_no, b.item_size, b.item_rem, b.item_supcust, b.product_area, b.exec_standard, b.item_level, b.item_picture, b.year_no,\r\n" +
                "c.branch_name, c.branch_clsno, d.color_name, e.size_name, f.item_clsname, g.item_brandname, h.sup_name, i.fabric_name, j.branch_clsname, k.season_name,\r\n" +
                "ISNULL(dc.dcm_otw_qty, 0) AS dcm_otw_qty, ISNULL(dc.dcm_otw_qty, 0) + a.stock_qty AS sum_stock_qty,\r\n" +
                "pc.cost_price, pc.base_price, pc.sale_price, pc.vip_price, pc.scheme_price,\r\n" +
                "pc.cost_price * a.stock_qty AS cost_amt, pc.base_price * a.stock_qty AS base_amt,\r\n" +
                "pc.sale_price * a.stock_qty AS sale_amt, pc.vip_price * a.stock_qty AS vip_amt,\r\n" +
                "pc.scheme_price * a.stock_qty AS scheme_amt, pc.cost_price * a.stock_qty / (1 + ISNULL(b.purchase_tax, 0)) AS notax_amt\r\n" +
                "FROM (\r\n" +
                "  SELECT a.item_no, a.item_barcode, LEFT(a.branch_no, 4) AS branch_no, SUM(a.stock_qty) AS stock_qty,\r\n" +
                "  c.size_id, c.color_id\r\n" +
                "  FROM t_im_barcode_stock a WITH(NOLOCK)\r\n" +
                "  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\n" +
                "  INNER JOIN t_bd_item_barcode c WITH(NOLOCK) ON a.item_no = c.item_no AND a.item_barcode = c.item_barcode\r\n");

            // Each filter clause starts with "AND " so clauses can be concatenated in any order;
            // the first "AND" is stripped once before WHERE is emitted. These filters sit in the
            // inner grouped query, so they narrow which stock rows are summed.
            StringBuilder sbWhere = new StringBuilder();

            // A filter is added only when the key exists and its trimmed value is non-empty;
            // GetParams uses the identical test, keeping placeholders and parameters in step.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Matches the raw, ungrouped branch code against a prefix pattern that GetParams
                // builds.
                sbWhere.Append("AND a.branch_no LIKE @branch_no ");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND a.item_no LIKE @item_no ");
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND a.item_barcode LIKE @item_barcode ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.item_clsno LIKE @item_clsno ");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.item_brand LIKE @item_brand ");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.item_subno LIKE @item_subno ");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Supplier, season, year, colour and size are exact comparisons rather than LIKE
                // patterns.
                sbWhere.Append("AND b.main_supcust = @supcust_no ");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.season_no = @season_id ");
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND b.year_no = @year_no ");
            }

            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND c.color_id = @color_id ");
            }

            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append("AND c.size_id = @size_id ");
            }

            // When SetItemGrant returns false, every filter collected so far is dropped and
            // replaced by an always-false clause, so the report returns no rows.
            if (!SetItemGrant(currentOperId, sbWhere))
            {
                sbWhere.Clear();
                sbWhere.Append("AND 1 = 2 ");
            }

            else
            {
                List<string> listBranch = new List<string>();
                // The result is -1 for no access, 0 for a restricted list placed in listBranch,
                // and 1 for unrestricted access, in which case no branch clause is added at all.
                int grantRes = GetGrantBranchNos(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, listBranch);
                if (grantRes == -1)
                {
                    sbWhere.Clear();
                    sbWhere.Append("AND 1 = 2 ");
                }

                else if (grantRes == 0)
                {
                    // Each branch code is wrapped in single quotes with embedded quotes doubled,
                    // e.g. ["0001","0002"] becomes '0001','0002'; the list is inlined as literals
                    // rather than parameters and compared with the four-character prefix used for
                    // grouping.
                    string tmpStr = string.Join(",", listBranch.Select(b => string.Format("'{0}'", b == null ? b : b.Replace("'", "''"))));
                    sbWhere.AppendFormat("AND LEFT(a.branch_no, 4) IN ({0}) ", tmpStr);
                }
            }

            string tmpWhere = sbWhere.ToString();
            if (tmpWhere.Length > 0)
            {
                // Substring(3) removes the leading "AND", e.g. "AND a.item_no LIKE @item_no "
                // becomes " a.item_no LIKE @item_no ".
                sb.AppendFormat("WHERE {0} ", tmpWhere.Substring(3));
            }

            // Outer joins use the grouped four-character branch code, so branch info, branch
            // prices and transit rows match only when keyed by that same code. The INNER JOINs to
            // item and branch info drop grouped rows whose item or branch has no master record.
            sb.Append("GROUP BY a.item_no, a.item_barcode, LEFT(a.branch_no, 4), c.size_id, c.color_id\r\n" +
                ") a\r\n" +
                "INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\n" +
                "INNER JOIN t_bd_branch_info c WITH(NOLOCK) ON a.branch_no = c.branch_no\r\n" +
                "LEFT JOIN t_bd_color_code d WITH(NOLOCK) ON a.color_id = d.color_id\r\n" +
                "LEFT JOIN t_bd_size_code e WITH(NOLOCK) ON a.size_id = e.size_id\r\n" +
                "LEFT JOIN t_bd_item_cls f WITH(NOLOCK) ON b.item_clsno = f.item_clsno\r\n" +
                "LEFT JOIN t_bd_item_brand g WITH(NOLOCK) ON b.item_brand = g.item_brand\r\n" +
                "LEFT JOIN t_bd_supcust_info h WITH(NOLOCK) ON b.main_supcust = h.supcust_no AND h.supcust_flag = 'S'\r\n" +
                "LEFT JOIN t_bd_fabric_code i WITH(NOLOCK) ON b.fabric_no = i.fabric_id\r\n" +
                "LEFT JOIN t_bd_branch_area j WITH(NOLOCK) ON c.branch_clsno = j.branch_clsno\r\n" +
                "LEFT JOIN t_bd_season_code k WITH(NOLOCK) ON b.season_no = k.season_id\r\n" +
                "LEFT JOIN t_pc_branch_price pc WITH(NOLOCK) ON a.item_no = pc.item_no AND a.branch_no = pc.branch_no\r\n");

            // 14 days is the fallback transit window.
            int addOnthewayStockDay = 14;

            string tmpDay = base.SysSettingSrv.GetSystemValByVarId("add_onthewaystock_day", null);
            // TryParse sets the out value to 0 on failure, so 14 is restored explicitly; e.g. a
            // setting of "7" limits transit sheets to a work_date within the last seven days,
            // while an empty or non-numeric value keeps 14.
            if (!int.TryParse(tmpDay, out addOnthewayStockDay))
            {
                addOnthewayStockDay = 14;
            }

            // Transit quantity is ordered minus received (qty - qty2) from approved DO sheets and
            // MD sheets with db_no '-' whose status is '0' or '3'. DO and MD branches are cut to
            // four characters to match the grouped stock rows.
            sb.AppendFormat("LEFT JOIN (\r\n" +
                "  SELECT t.d_branch_no, t.item_barcode, SUM(t.dcm_otw_qty) AS dcm_otw_qty\r\n" +
                "  FROM (\r\n" +
                "    SELECT LEFT(a.d_branch_no, 4) AS d_branch_no, b.item_barcode, SUM(qty - ISNULL(qty2, 0)) AS dcm_otw_qty\r\n" +
                "    FROM t_im_sheet_master a WITH(NOLOCK)\r\n" +
                "    INNER JOIN t_im_sheet_barcode_qty b WITH(NOLOCK) ON a.sheet_no = b.sheet_no\r\n" +
                "    WHERE a.trans_no = 'DO' AND a.approve_flag = '1' AND a.order_status IN ('0', '3')\r\n" +
                "    AND a.work_date >= DATEADD(day, -{0}, GETDATE())\r\n" +
                "    GROUP BY LEFT(a.d_branch_no, 4), b.item_barcode\r\n" +
                "    UNION ALL\r\n" +
                "    SELECT LEFT(a.d_branch_no, 4) AS d_branch_no, b.item_barcode, SUM(qty - ISNULL(qty2, 0)) AS dcm_otw_qty\r\n" +
                "    FROM t_im_sheet_master a WITH(NOLOCK)\r\n" +
                "    INNER JOIN t_im_sheet_barcode_qty b WITH(NOLOCK) ON a.sheet_no = b.sheet_no\r\n" +
                "    WHERE a.trans_no = 'MD' AND a.db_no = '-' AND a.approve_flag = '1'\r\n" +
                "    AND a.order_status IN ('0', '3')\r\n" +
                "    AND a.work_date >= DATEADD(day, -{0}, GETDATE())\r\n" +
                "    GROUP BY LEFT(a.d_branch_no, 4), b.item_barcode ) t\r\n" +
                "  GROUP BY t.d_branch_no, t.item_barcode\r\n" +
                ") dc ON a.branch_no = dc.d_branch_no AND a.item_barcode = dc.item_barcode\r\n" +
                "", addOnthewayStockDay);

            // This WHERE belongs to the outer query after all joins, so it filters on the branch
            // class from t_bd_branch_info c; it is the only clause there, hence no leading AND.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append("WHERE c.branch_clsno LIKE @branch_clsno ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Derives branch access from the two stock rights, the super-grant flag and the
        /// Look_Other_Stock setting; listBranch is filled in place and is meaningful only when the
        /// result is 0.
        /// </summary>
        private int GetGrantBranchNos(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo,
            List<string> listBranch)
        {
            bool hasStockRight = GrantSrv.HasStockRight(currentOperId);
            bool hasOtherStockRight = GrantSrv.HasOtherStockRight(currentOperId);

            // Without either right nothing can be shown, so -1 is returned before any branch
            // lookup.
            if (!hasStockRight && !hasOtherStockRight)
            {
                return -1;
            }

            // Operator 1001 and super-grant operators skip the grant list and get no limit only
            // with both stock rights; otherwise the list stays empty and -1 follows.
            if (currentOperId != "1001")
            {
                bool isSuper = GrantSrv.SuperGrant_flag(currentOperId);

                if (!isSuper)
                {
                    // When Look_Other_Stock is "1", an empty operator id is passed to
                    // GetGrantBranchList instead of the current one, and branch "0000" is then
                    // removed from the result unless the current branch is "0000" itself.
                    bool vLookOtherStock = SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";
                    string vOperId4SqlCmd = vLookOtherStock ? string.Empty : currentOperId;
                    List<string> listGrantBranchIds = GetGrantBranchList(vOperId4SqlCmd, currentBranchNo, isAreaLogin, currentAreaNo);
                    if (vLookOtherStock && currentBranchNo != "0000") listGrantBranchIds.Remove("0000");

                    listBranch.AddRange(listGrantBranchIds);
                }

                else if (hasStockRight && hasOtherStockRight)
                {
                    return 1;
                }
            }

            else
            {
                if (hasStockRight)
                {
                    if (hasOtherStockRight)
                    {
                        return 1;
                    }
                }
            }

            // Without the own-stock right the current branch is removed; without the other-stock
            // right only the current branch is kept. E.g. list ["0001","0002"], current branch
            // "0001", own-stock right only: the list becomes ["0001"] and 0 is returned.
            if (!hasStockRight)
            {
                listBranch.RemoveAll(b => b == currentBranchNo);
            }

            if (!hasOtherStockRight)
            {
                listBranch.RemoveAll(b => b != currentBranchNo);
            }

            // An empty list means no rows, e.g. own-stock right only while the current branch is
            // absent from the grant list.
            if (listBranch.Count == 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Aggregates over the outer select's aliases; only quantities and amounts are summed,
        /// never unit prices.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumSql = "SUM(stock_qty) AS stock_qty, SUM(dcm_otw_qty) AS dcm_otw_qty, SUM(sum_stock_qty) AS sum_stock_qty,\r\n" +
                "SUM(cost_amt) AS cost_amt, SUM(base_amt) AS base_amt, SUM(sale_amt) AS sale_amt,\r\n" +
                "SUM(vip_amt) AS vip_amt, SUM(scheme_amt) AS scheme_amt, SUM(notax_amt) AS notax_amt";
            return sumSql;
        }

        /// <summary>
        /// Orders by the grouped branch code, then item.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no, item_no";
        }

        /// <summary>
        /// Creates one parameter per filter under the same presence and non-empty test as
        /// GetSqlString; the LIKE wildcards are added here, not in the SQL text. The value is sent
        /// untrimmed even though the emptiness check trims it.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listParam = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match, e.g. "00" becomes "00%", matching any branch code starting with
                // 00; item_clsno, item_brand and branch_clsno follow the same pattern.
                listParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Contains match, e.g. "A12" becomes "%A12%"; item_barcode and item_subno are
                // built the same way.
                listParam.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@item_barcode", "%" + conditions["item_barcode"].ToObject<string>() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@item_subno", "%" + conditions["item_subno"].ToObject<string>() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Passed unchanged for the exact comparisons in the inner query.
                listParam.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>()));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>()));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Feeds the outer WHERE on branch class rather than the inner grouped query.
                listParam.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>() + "%"));
            }
            return listParam;
        }
    }
}
