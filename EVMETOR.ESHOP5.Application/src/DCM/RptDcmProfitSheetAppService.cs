/*
 * Builds a per-line profit report for DO, DI, MO and MI sheets whose receiving branch has
 * trade_type '3'. GetSqlString fills two placeholders in a fixed query: conditions on the sheet
 * master inside a derived table, and filters on that table's computed columns outside it,
 * including branch restrictions from the operator's login. GetParams adds a parameter for each
 * filter clause under the same key check. Cost comes from the sending branch's daily cost price on
 * the sheet's work date.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptDcmProfitSheetAppService : BaseReportAppService< RptDcmProfitSheetDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Derived table a maps each sheet to a sending branch fbranch_no (four-character
            // prefix), a receiving branch tbranch_no (full code) and in_flag, +1 for DO and MO and
            // -1 for DI and MI. Quantities, amounts, cost and profit are multiplied by in_flag, so
            // incoming lines show negative, while profit_per cancels the sign. Example: sub_amt
            // 100, real_qty 10, cost 7 give profit 30 and profit_per 0.3, or profit -30 and
            // profit_per 0.3 on a DI line.
            string tmpSql = @" 
SELECT  a.fbranch_no ,
        fbranch_name = ( SELECT branch_name FROM   dbo.t_bd_branch_info WHERE  branch_no = a.fbranch_no ) ,
        a.tbranch_no ,
        tbranch_name = ( SELECT branch_name FROM   dbo.t_bd_branch_info WHERE  branch_no = a.tbranch_no ) ,
        a.trans_no ,
        a.sheet_no ,
        c.item_no ,
        item_picture=(SELECT item_picture FROM t_bd_item_info  WHERE item_no=c.item_no),
        real_qty = b.real_qty * a.in_flag ,
        sub_amt = b.sub_amt * a.in_flag ,
        c.cost_price ,
        cost_amt = b.real_qty * c.cost_price * a.in_flag ,
        profit_amt = ( b.sub_amt - b.real_qty * c.cost_price ) * a.in_flag ,
        CASE b.sub_amt
          WHEN 0 THEN 0
          ELSE ( b.sub_amt - b.real_qty * c.cost_price ) * a.in_flag
               / ( b.sub_amt * a.in_flag )
        END AS profit_per ,
        a.in_flag
FROM    ( SELECT    trans_no ,
                    sheet_no ,
                    fbranch_no = ( CASE WHEN trans_no IN ( 'DO', 'MO' ) THEN LEFT(branch_no, 4) ELSE LEFT(d_branch_no, 4) END ) ,
                    tbranch_no = ( CASE WHEN trans_no IN ( 'DO', 'MO' ) THEN d_branch_no ELSE branch_no END ) ,
                    in_flag = ( CASE WHEN trans_no IN ( 'DO', 'MO' ) THEN 1 ELSE -1 END ) ,
                    branch_flag ,
                    work_date
          FROM      t_im_sheet_master
          {0}
        ) a
        JOIN t_im_sheet_detail b ON b.sheet_no = a.sheet_no
        JOIN t_da_jxc_daysum c ON c.item_no = b.item_no AND c.oper_date = CONVERT(CHAR(10), a.work_date, 121) AND c.branch_no = fbranch_no
{1}
GROUP BY a.fbranch_no ,a.tbranch_no ,a.trans_no ,a.sheet_no ,c.item_no ,b.real_qty ,a.in_flag ,b.sub_amt ,c.cost_price";
            // conSB holds conditions on t_im_sheet_master columns for {0}; filterSB holds
            // conditions on the derived columns of a for {1}, because fbranch_no and tbranch_no
            // exist only outside the derived table.
            StringBuilder conSB = new StringBuilder();
            StringBuilder filterSB = new StringBuilder();
            // Only approved sheets of the four transfer types are read, and the receiving side
            // must belong to a trade_type '3' branch: d_branch_no for DO and MO, branch_no for DI
            // and MI.
            conSB.Append(" AND approve_flag = '1'");
            conSB.Append(" AND trans_no IN ( 'DO', 'DI','MO','MI' )");
            conSB.Append(@" AND ( 
							   ( trans_no IN ( 'DO', 'MO' ) AND LEFT(d_branch_no, 4) IN ( SELECT branch_no FROM t_bd_branch_info WHERE trade_type ='3' ))
                                    OR ( trans_no IN ( 'DI', 'MI' ) AND LEFT(branch_no, 4) IN ( SELECT branch_no FROM t_bd_branch_info WHERE trade_type ='3' ))
                                   )");
            // Each clause here has a matching parameter in GetParams under the same key check;
            // adding one without the other leaves the SQL naming an undeclared parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                conSB.Append(" AND work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conSB.Append(" AND work_date <= @endDate ");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                conSB.Append("  AND sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The request key branch_no filters the sending branch fbranch_no, not the
                // master's branch_no.
                filterSB.Append(" AND fbranch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("tbranch_no") && !string.IsNullOrEmpty(conditions["tbranch_no"].ToObject<string>().Trim()))
            {
                filterSB.Append(" AND tbranch_no LIKE @tbranch_no");
            }
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                filterSB.Append(" AND trans_no LIKE @trans_no");
            }

            string grantSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Single quotes are doubled so the branch number can sit inside the quoted literals
            // built below.
            string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
            // Operator '1001' skips every branch restriction that follows.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Both the master's branch_flag prefix and the receiving branch prefix must
                    // fall in the granted list.
                    filterSB.Append(" AND left(a.branch_flag,4) IN(" + grantSql + ") AND LEFT(a.tbranch_no,4) in (" + grantSql + ")");
                }
                else
                {
                    // Login branch '0000' excludes, on both sides, branches listed with a
                    // branch_header other than '0000'; codes absent from t_bd_branch_info still
                    // pass.
                    if (currentBranchNo == "0000")
                    {
                        filterSB.Append("  and left(a.branch_flag,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')  ");
                        filterSB.Append("  and left(a.tbranch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000') ");
                    }
                    else if (IsBranchHeader(currentBranchNo))
                    {
                        // A header branch sees, on both sides, the branches it heads plus itself
                        // when its trade_type is '1'.
                        filterSB.Append(" and left(a.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        filterSB.Append(" and left(a.tbranch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))");
                    }
                    else
                    {
                        // Any other branch is limited to its own branch_flag prefix; the receiving
                        // side is not restricted.
                        filterSB.Append(" and left(a.branch_flag,4) = '" + safeBranchNo + "' ");
                    }
                }
            }

            // WHERE 1=1 lets every fragment start with AND; conSB is never empty after the fixed
            // conditions, while an empty filterSB leaves {1} blank.
            string contionStr = conSB.Length > 0 ? string.Format(" WHERE 1=1 {0}", conSB.ToString()) : "";
            string filterStr = filterSB.Length > 0 ? string.Format(" WHERE 1=1 {0}", filterSB.ToString()) : "";


            // The query's GROUP BY feeds no aggregate, so it returns one row per distinct
            // combination of its columns.
            string sql = string.Format(tmpSql, contionStr, filterStr);
            return sql;
        }
        protected override string GetSumSqlString()
        {
            // Totals add the signed values, so incoming lines offset outgoing ones; cost_price and
            // profit_per are not summed.
            return @"SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,SUM(cost_amt) AS cost_amt,SUM(profit_amt) AS profit_amt";
        }
        protected override string GetDefaultSort()
        {
            return "fbranch_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime startDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    startDate = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", startDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateObj = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //如果是当天，查询具体时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateObj = time.Value;
                    }
                    else
                    {
                        endDateObj = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDateObj));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % gives prefix matching for the LIKE clauses, e.g. trans_no 'D'
                // matches both DO and DI.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("tbranch_no") && !string.IsNullOrEmpty(conditions["tbranch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@tbranch_no", conditions["tbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }
    }
}
