/*
 * Totals takings by payment name from the payment flow and gives each name's share of the grand
 * total. GetParams builds the date parameters and the branch-prefix parameter. GetSqlString adds
 * the matching filters under the same presence test, then the permission filter from
 * Wsm.WsmReportSql.AppendGrant on a.branch_no.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 付款分类分析
    /// </summary>
    public class RptCashierBillPaysAnalysisAppService : BasePhoneReportAppService<RptCashierBillPaysAnalysisDTO>
    {

        /// <summary>
        /// Supplies parameters for the takings-by-payment-type query; the date rules match the
        /// member sales report.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions)
        {
            DateTime? dtNow = DateTime.Now;
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtBegin = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begindate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBegin.HasValue)
                {
                    begindate = dtBegin.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", begindate) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEnd = conditions["endDate"].ToObject<DateTime?>();
                DateTime enddate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEnd.HasValue)
                {
                    // An end date at or past this moment is capped at now; with no time part it
                    // runs to 23:59:59 of that day.
                    if (DateTime.Compare(dtEnd.Value, DateTime.Now) >= 0 && dtNow.HasValue)
                    {
                        enddate = dtNow.Value;
                    }
                    else
                    {
                        //判断截至日期的时分秒是不是0 
                        if (dtEnd.Value.TimeOfDay.Ticks > 0)
                        {
                            // A time past midnight, e.g. 14:00, is used as given, so later
                            // payments that day are left out.
                            enddate = dtEnd.Value;
                        }
                        else
                        {
                            enddate = dtEnd.Value.AddHours(23).AddMinutes(59).AddSeconds(59); //时分秒设置为23:59:59
                        }
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", enddate) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This is a prefix match through the added %; with the % counted in the size of 8,
                // the branch code itself can be at most 7 characters.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            return sqlParams;
        }

        /// <summary>
        /// 按付款方式汇总收款（同收银对账），pay_rate 为占全部收款的比例
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows with sell_way 'C' are left out, and 'B' and 'D' amounts are subtracted. Pay
            // ways RPA, GIF and CHG and rows with memo ORD_PAY are dropped. The pay_flag test also
            // drops payments with no t_bd_payment_info row, since a null flag fails IN. REPLACE
            // folds one payment name into another so both sum as one row. pay_rate divides each
            // row by SUM(SUM(...)) OVER(), the total over all grouped rows, and is 0 when that
            // total is 0; e.g. 600 of 1000 gives 0.6.
            string sql = @"SELECT REPLACE(b.pay_name, '零钱包存款', '人民币现金') AS pay_name, SUM(CASE a.sell_way WHEN 'B' THEN -a.pay_amount WHEN 'D' THEN -a.pay_amount ELSE a.pay_amount END) AS real_amt,
        CASE SUM(SUM(CASE a.sell_way WHEN 'B' THEN -a.pay_amount WHEN 'D' THEN -a.pay_amount ELSE a.pay_amount END)) OVER() WHEN 0 THEN 0 ELSE SUM(CASE a.sell_way WHEN 'B' THEN -a.pay_amount WHEN 'D' THEN -a.pay_amount ELSE a.pay_amount END) / SUM(SUM(CASE a.sell_way WHEN 'B' THEN -a.pay_amount WHEN 'D' THEN -a.pay_amount ELSE a.pay_amount END)) OVER() END AS pay_rate
FROM    t_rm_payflow a LEFT JOIN t_bd_payment_info b ON b.pay_way = a.pay_way
WHERE   a.sell_way <> 'C' AND a.pay_way NOT IN('RPA','GIF') AND b.pay_flag IN ('0','1','6') AND (a.memo <> 'ORD_PAY' OR a.memo IS NULL)
        AND (a.pay_way <> 'CHG' OR a.pay_way IS NULL) {0}
GROUP BY REPLACE(b.pay_name, '零钱包存款', '人民币现金')";
            StringBuilder sb = new StringBuilder();
            // Mirrors the key test in GetParams, so every placeholder added here has its
            // parameter.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("beginDate")) sb.Append(" AND a.oper_date >= @beginDate");
            if (has("endDate")) sb.Append(" AND a.oper_date <= @endDate");
            // Matches by prefix through the % that GetParams adds, so a short code takes in every
            // branch below it.
            if (has("branch_no")) sb.Append(" AND a.branch_no LIKE @branch_no");
            // AppendGrant writes into the same builder, so the permission filter joins the user
            // filters in the {0} slot ahead of GROUP BY.
            Wsm.WsmReportSql.AppendGrant(sb, currentOperId, currentBranchNo, isAreaLogin, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true), () => IsBranchHeader(currentBranchNo), "a.branch_no");
            return string.Format(sql, sb.ToString());
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

    }
}
