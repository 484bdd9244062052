/*
 * Builds the DO sheet trace report: each approved DO sheet appears alongside every approved DI
 * sheet whose voucher_no points back to it. GetSqlString fills a SQL template with three WHERE
 * fragments: {0} narrows the subquery b that sums DI amounts per DO, {1} narrows the outer DO
 * rows, and {2} applies branch permissions to the wrapped result aa. GetParams supplies the
 * parameters for the same optional conditions, so the two methods must test identical keys.
 * GetSumSqlString totals the outer columns and uses do_row_no to avoid counting a DO once per
 * joined DI.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 配货单执行情况查询
    /// </summary>
    public class RptDOSheetTraceStateAppService : Core.BaseReportAppService<RptDOSheetTraceStateDTO>
    {
        public RptDOSheetTraceStateAppService()
        {
        }

        /// <summary>
        /// 获取SQL语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
           string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //1：统计出DO单据的金额，实际发货数量，通过DO单号关联出DI转货单的执行情况
            //2：联出DO单据的金额实际发货数量
            string sql = @" 
SELECT  *
FROM    ( SELECT    t_im_sheet_master.sheet_no ,
                    t_im_sheet_master.branch_no ,
                    t_im_sheet_master.d_branch_no ,
                    branch_name = ( SELECT TOP 1
                                            branch_name
                                    FROM    t_bd_branch_info
                                    WHERE   branch_no = t_im_sheet_master.branch_no
                                  ) ,
                    d_branch_name = ( SELECT    branch_name
                                      FROM      t_bd_branch_info
                                      WHERE     branch_no = t_im_sheet_master.d_branch_no
                                    ) ,
                    CONVERT(VARCHAR(10), t_im_sheet_master.work_date, 121) AS work_date ,
                    t_im_sheet_master.confirm_man ,
                    confirm_manname = ( SELECT TOP 1
                                                oper_name
                                        FROM    t_sys_operator
                                        WHERE   oper_id = t_im_sheet_master.confirm_man
                                      ) ,
                    t_im_sheet_master.sheet_amt ,
                    ( CASE t_im_sheet_master.order_status
                        WHEN '0' THEN '未处理'
                        WHEN '1' THEN '部分发货'
                        WHEN '2' THEN '全部发货'
                        WHEN '3' THEN '部分收货'
                        WHEN '5' THEN '已终止'
                        WHEN '4' THEN '全部收货'
                        ELSE '未收货'
                      END ) AS order_status ,
                    di_sheet_no = a.sheet_no ,
                    di_work_date = a.work_date ,
                    di_confirm_man = a.confirm_man ,
                    di_confirm_manname = ( SELECT TOP 1
                                                    oper_name
                                           FROM     t_sys_operator
                                           WHERE    oper_id = a.confirm_man
                                         ) ,
                    di_sheet_amt = ISNULL(( SELECT  SUM(CONVERT(DECIMAL(16, 4), real_qty
                                                        * valid_price))
                                            FROM    t_im_sheet_detail i
                                            WHERE   i.sheet_no = a.sheet_no
                                          ), 0) ,
                    di_sum_amt = ISNULL(b.sum_amt, 0) ,
                    real_qty_total = ISNULL(( SELECT    SUM(x.real_qty)
                                              FROM      t_im_sheet_detail x
                                              WHERE     x.sheet_no = t_im_sheet_master.sheet_no
                                            ), 0) ,
                    real_qty_di_total = ISNULL(( SELECT SUM(x.real_qty)
                                                 FROM   t_im_sheet_detail x
                                                 WHERE  x.sheet_no = a.sheet_no
                                               ), 0) ,
                    do_row_no = ROW_NUMBER() OVER ( PARTITION BY t_im_sheet_master.sheet_no ORDER BY a.sheet_no )
          FROM      t_im_sheet_master
                    LEFT JOIN ( SELECT  voucher_no ,
                                        sheet_no ,
                                        work_date ,
                                        confirm_man ,
                                        sheet_amt
                                FROM    t_im_sheet_master
                                WHERE   ISNULL(approve_flag, '0') = '1'
                                        AND trans_no = 'DI'
                              ) a ON t_im_sheet_master.sheet_no = a.voucher_no
                    LEFT JOIN ( SELECT  a.sheet_no ,
                                        SUM(b.sheet_amt) AS sum_amt
                                FROM    t_im_sheet_master a ,
                                        t_im_sheet_master b
                                {0}
                                GROUP BY a.sheet_no
                              ) b ON ( t_im_sheet_master.sheet_no = b.sheet_no )
          {1}
        ) aa
{2}";
            // wheres fills slot {0}, wherem fills slot {1} and wherep fills slot {2}. Inside the
            // {0} subquery, alias a is the DO sheet and b the DI sheet. The outer alias a is the
            // DI subquery instead, so the two must not be mixed up.
            StringBuilder wheres = new StringBuilder();
            StringBuilder wherem = new StringBuilder();
            StringBuilder wherep = new StringBuilder();
            //配货单关联的明细单 A---配货单  B--明细单
            wheres.Append(" AND a.trans_no = 'DO'");
            wheres.Append(" AND b.trans_no = 'DI'");
            wheres.Append(" AND ISNULL(a.approve_flag, '0') = '1'");
            wheres.Append(" AND ISNULL(b.approve_flag, '0') = '1'");
            // This turns the comma join in the b subquery into a DO-to-DI join. Without it,
            // SUM(b.sheet_amt) would run over every pair of approved sheets.
            wheres.Append(" AND a.sheet_no = b.voucher_no");
            //配货单
            wherem.Append(" AND trans_no = 'DO'");
            // A DO whose voucher_no starts with 'MD' is excluded. A null voucher_no becomes '',
            // and LEFT('', 2) <> 'MD' holds, so such sheets stay in.
            wherem.Append(" AND LEFT(ISNULL(t_im_sheet_master.voucher_no, ''), 2) <> 'MD'");
            wherem.Append(" AND ISNULL(approve_flag, '0') = '1'");
            // Date and branch filters go into both wheres and wherem, so DI sums are computed only
            // for DO sheets in the same range. They filter oper_date, while the report shows
            // work_date. GetParams adds @beginDate under the identical test.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wheres.Append(" AND a.oper_date >= @beginDate ");
                wherem.Append(" AND oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()) )
            {
                wheres.Append(" AND a.oper_date <= @endDate ");
                wherem.Append(" AND oper_date <= @endDate ");
            }
            // The parameter is built as the trimmed value plus "%". This makes the match a prefix:
            // "01" matches "0101".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                wheres.Append(" AND a.branch_no LIKE @branch_no");
                wherem.Append(" AND branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                wheres.Append(" AND a.d_branch_no LIKE @d_branch_no");
                wherem.Append(" AND d_branch_no LIKE @d_branch_no");
            }
            // The sheet_no and order_status filters narrow only the outer DO rows. Subquery b is
            // joined back by sheet_no, so its extra rows are simply never matched.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                wherem.Append(" AND t_im_sheet_master.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("order_status") && !string.IsNullOrEmpty(conditions["order_status"].ToObject<string>().Trim()))
            {
                // A null order_status compares as 0, so filtering on "0" also returns sheets with
                // no status.
                wherem.Append(" AND isnull(t_im_sheet_master.order_status,0)=@order_status");
            }

            // The fragment returned here is only used inside the IN(...) lists of the area-login
            // branch below.
            string grantBranchSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // For operator "1001", wherep stays empty and slot {2} becomes "", so no branch
            // restriction is applied.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Only the first four characters of both the shipping and the receiving branch
                    // are compared. Both must appear in the granted list, and both must be
                    // branches with branch_header '0000' and trade_type other than '1'.
                    wherep.Append(" AND left(aa.branch_no,4) IN(" + grantBranchSql + ") and left(aa.d_branch_no,4) in (" + grantBranchSql + ")");
                    wherep.Append(" and left(aa.branch_no,4) IN(select branch_no from t_bd_branch_info where branch_header='0000' and trade_type!='1') ");
                    wherep.Append(" and left(aa.d_branch_no,4) IN(select branch_no from t_bd_branch_info where branch_header='0000' and trade_type!='1')");
                }
                else
                {
                    // Login branch "0000" keeps the same branch_header/trade_type rule on both
                    // ends, without a granted list.
                    if (currentBranchNo == "0000")
                    {
                        wherep.Append(" and left(aa.branch_no,4) IN(select branch_no from t_bd_branch_info where branch_header='0000' and trade_type!='1') ");
                        wherep.Append(" and left(aa.d_branch_no,4) IN(select branch_no from t_bd_branch_info where branch_header='0000' and trade_type!='1')");
                    }
                    else
                    {
                        // The branch number is concatenated into SQL literals below. Doubling
                        // single quotes keeps it inside the quotes, and a null becomes ''.
                        string branchNoLiteral = (currentBranchNo ?? "").Replace("'", "''");
                        // When IsBranchHeader is true, the shipping branch may be any branch
                        // headed by this one, or this branch itself if its trade_type is '1'. Only
                        // branch_no is restricted here, not d_branch_no.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            wherep.Append(" and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='"+ branchNoLiteral + "' or ( trade_type='1' and branch_no='"+ branchNoLiteral + "')) ");
                        }
                        else
                        {
                            // Otherwise, the first four characters of the shipping branch must
                            // equal the login branch exactly.
                            wherep.Append(" and left(aa.branch_no,4) = '" + branchNoLiteral + "' ");
                        }
                    }
                }
            }

            // wheres and wherem always hold fixed conditions, so only wherep can be empty. "WHERE
            // 1=1" lets every fragment begin with AND.
            string whereString_s = wheres.Length > 0 ? string.Format(" WHERE 1=1 {0}", wheres.ToString()) : "";
            string whereString_m = wherem.Length > 0 ? string.Format(" WHERE 1=1 {0}", wherem.ToString()) : "";
            string whereString_p = wherep.Length > 0 ? string.Format(" WHERE 1=1 {0}", wherep.ToString()) : "";

            // The template has no braces other than {0} to {2}. Any literal brace added to it
            // would have to be doubled for string.Format.
            string sqlString = string.Format(sql, whereString_s, whereString_m, whereString_p);

            return sqlString;
        }

        /// <summary>
        /// 获取汇总字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // These sum columns of the outer result, which are defined in the SELECT of
            // GetSqlString. DO totals count only the first row of each DO sheet.
            string sumSqlString = @"SUM(CASE WHEN do_row_no = 1 THEN real_qty_total ELSE 0 END) AS real_qty_total,SUM(CASE WHEN do_row_no = 1 THEN sheet_amt ELSE 0 END) AS sheet_amt,SUM(real_qty_di_total) AS real_qty_di_total,SUM(di_sheet_amt) AS di_sheet_amt";
            // Example: a DO with sheet_amt 100 joined to three DIs yields three rows with
            // do_row_no 1, 2 and 3. Its sheet_amt adds 100, not 300. A DO with no DI still has one
            // row with do_row_no 1 from the LEFT JOIN. DI columns are summed on every row.
            return sumSqlString;
        }

        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // branch_no here is the column of the outer result aa.
            return "branch_no";
        }

        /// <summary>
        /// 获取SQL条件参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter is added only when GetSqlString references it, so the condition tests
            // must stay in step with that method.
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the 1900-01-01 default leaves the lower bound
                // effectively open.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bd = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    bd = beginDate.Value;
                }
                result.Add(new SqlParameter("@beginDate", bd));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime ed = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When the end day is today or later and a time was passed, that moment
                    // becomes the bound. Otherwise the end day is extended to its last second.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        ed = time.Value;
                    }
                    else
                    {
                        // Day D becomes D 23:59:59. Moments after that second, within its
                        // fraction, are still excluded.
                        ed = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", ed));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_status") && !string.IsNullOrEmpty(conditions["order_status"].ToObject<string>().Trim()))
            {
                // order_status is matched exactly, with no "%" appended.
                result.Add(new SqlParameter("@order_status", conditions["order_status"].ToObject<string>().Trim()));
            }
            return result;
        }
    }
}
