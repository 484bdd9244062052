/*
 * Produces a sales-and-stock summary for each store and barcode over a date range, or for each
 * store and item when the grid asks for it. GetSqlString sums daily barcode rows for purchases and
 * sales, then joins store, item, category, color, size, price and current stock data. GetParams
 * supplies the date range and store pattern on every call, and the category and area patterns only
 * when they are given. The Where helper and GetParams test each optional key the same way, so a
 * SQL clause appears only when its parameter is also added.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 单品销售分析汇总表AppService
    /// </summary>
    public class RptSKUAnalysisSummaryAppService : BaseReportAppService<RptSKUAnalysisSummaryDTO>
    {
        /// <summary>
        /// Totals the six numeric columns that both the barcode query and the item query return.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty,SUM(stock_amt) AS stock_amt,SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(income_qty) AS income_qty,SUM(income_amt) AS income_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,item_no";
        }

        /// <summary>
        /// 行查询：条码日进销存 t_da_jxc_daysum_barcode 按门店、条码（颜色、尺码）汇总期间的进货（pi）与销售
        /// （前台销售 - 退货 + 赠送 + 批发 - 批发退货，同条码滞销分析），库存为 t_im_barcode_stock 的当前库存（门店前四位），
        /// 库存金额按门店零售价（无门店价时取档案零售价）；按款汇总（RptSKUAnalysisSummaryItem）不分条码。条件与 GetParams 相同
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The category filter goes inside the subquery, so rows of other categories are
            // dropped before the SUMs and never reach a total.
            string inner = Where(conditions, "item_clsno", " AND info.item_clsno LIKE @item_clsno");
            // Area and the access grants act on the outer query, after aggregation, through the
            // store aliases bi and a and the item alias iff.
            string outer = Where(conditions, "branch_area", " AND bi.branch_clsno LIKE @branch_area")
                + GrantByBranch("a", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("iff", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // CONVERT(CHAR(10), ..., 121) keeps only the yyyy-mm-dd part of each bound, so the
            // time that GetParams sets on the end date is dropped before the comparison. Sale
            // quantity adds gifts (pos_send_qty) while sale amount adds no gift term. Stock is
            // summed over stock rows whose store numbers share their first four characters and
            // joined to the report store by that prefix, e.g. stock stores 000101 and 000102 both
            // fold into 0001. The INNER JOIN drops rows whose store has no branch record, and when
            // both the store price and the item price are missing stock_amt is NULL.
            string rows = @"SELECT a.branch_no, bi.branch_name, a.item_no, iff.item_name, iff.item_clsno, ic.item_clsname,
                    a.item_barcode, barcode.color_id, barcode.size_id, c.color_name, s.size_name,
                    a.income_qty, a.income_amt, a.sale_qty, a.sale_amt, ISNULL(stock.stock_qty,0) AS stock_qty,
                    ISNULL(stock.stock_qty,0) * ISNULL(bl.sale_price, iff.sale_price) AS stock_amt
                FROM (
                    SELECT m.branch_no, m.item_no, m.item_barcode, SUM(m.pi_qty) AS income_qty, SUM(m.pi_amt) AS income_amt,
                        SUM(m.pos_qty - m.pos_ret_qty + m.pos_send_qty + m.so_qty - m.ri_qty) AS sale_qty,
                        SUM(m.pos_amt - m.pos_ret_amt + m.so_amt - m.ri_amt) AS sale_amt
                    FROM t_da_jxc_daysum_barcode m
                    LEFT JOIN t_bd_item_info info ON info.item_no = m.item_no
                    WHERE m.oper_date BETWEEN CONVERT(CHAR(10),@beginDate,121) AND CONVERT(CHAR(10),@endDate,121) AND m.branch_no LIKE @branch_no" + inner + @"
                    GROUP BY m.branch_no, m.item_no, m.item_barcode
                ) a
                INNER JOIN t_bd_branch_info bi ON bi.branch_no = a.branch_no
                LEFT JOIN t_bd_item_info iff ON iff.item_no = a.item_no
                LEFT JOIN t_bd_item_cls ic ON ic.item_clsno = iff.item_clsno
                LEFT JOIN t_pc_branch_price bl ON bl.branch_no = a.branch_no AND bl.item_no = a.item_no
                LEFT JOIN t_bd_item_barcode barcode ON barcode.item_barcode = a.item_barcode AND barcode.item_no = a.item_no
                LEFT JOIN t_bd_color_code c ON c.color_id = barcode.color_id
                LEFT JOIN t_bd_size_code s ON s.size_id = barcode.size_id
                LEFT JOIN (SELECT LEFT(branch_no,4) AS branch_no, item_barcode, SUM(stock_qty) AS stock_qty FROM t_im_barcode_stock
                    GROUP BY LEFT(branch_no,4), item_barcode) stock ON stock.branch_no = a.branch_no AND stock.item_barcode = a.item_barcode
                WHERE 1=1" + outer;
            // Any other gridFlag value gets one row per store and barcode.
            if (ConditionString(conditions, "gridFlag") != "RptSKUAnalysisSummaryItem")
            {
                return rows;
            }
            // For the item grid the barcode rows are summed again per store and item, dropping
            // barcode, color and size; because the outer filters already ran inside rows, these
            // totals cover only the stores and brands that passed them.
            return @"SELECT branch_no, branch_name, item_no, item_name, item_clsno, item_clsname,
                    SUM(income_qty) AS income_qty, SUM(income_amt) AS income_amt, SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                    SUM(stock_qty) AS stock_qty, SUM(stock_amt) AS stock_amt
                FROM (" + rows + @") t GROUP BY branch_no, branch_name, item_no, item_name, item_clsno, item_clsname";
        }

        private static string Where(Dictionary<string, JToken> conditions, string key, string where)
        {
            // Returns the clause only when the key exists and its trimmed value is non-empty;
            // GetParams applies the same test before adding the matching parameter, which keeps
            // clause and parameter paired.
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim()) ? where : string.Empty;
        }

        /// <summary>
        /// Unlike the season report, the dates and store parameters are always supplied, so the SQL
        /// can refer to them without checks.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();

            // 开始日期
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // The early default set above stays when the key is missing or blank after trimming,
            // so an open start covers all earlier rows.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A string that is not blank but gives no date leaves the default in place.
                DateTime? ret = conditions["beginDate"].ToObject<DateTime?>();
                if (ret.HasValue)
                {
                    beginDate = ret.Value;
                }
            }
            listParams.Add(new SqlParameter("@beginDate", beginDate));

            // 结束日期 
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? ret = conditions["endDate"].ToObject<DateTime?>();
                if (ret.HasValue)
                {
                    // An end date of today or later is capped at the caller's time when one is
                    // passed. Otherwise it is stretched to 23:59:59 so the whole day is included,
                    // e.g. 2-Mar becomes 2-Mar 23:59:59.
                    if (DateTime.Compare(ret.Value, DateTime.Now.Date) >= 0
                        && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = ret.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // With no usable end date the far-future default stays, so an open end reaches every
            // later row.
            listParams.Add(new SqlParameter("@endDate", endDate));

            // A store value of " 01 " becomes "01%" and matches every store number that starts
            // with 01.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                // A bare % matches every store when none is chosen.
                listParams.Add(new SqlParameter("@branch_no", "%"));
            }

            // Category and area are added only when given, so the SQL that uses them must handle
            // their absence.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Each pattern is trimmed and gets a trailing %, so " 02 " matches every category
                // number that starts with 02.
                listParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            // Holds at least three parameters (both dates and the store) and at most five.
            return listParams;
        }
    }
}
