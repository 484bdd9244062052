/*
 * Builds the monthly operator sales-target report. Each row of t_da_sale_target is set beside the
 * sales and gross profit that operator booked in the same yyyy-mm period, with completion
 * percentages. GetSqlString returns the query with a {0} slot filled by optional filters and
 * branch restrictions. GetParams supplies values for the @ placeholders those filters add.
 * GetSumSqlString and GetDefaultSort give the totals column list and the default order over the
 * query's aliases.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTargetOperMonthAppService : BaseReportAppService<RptTargetOperMonthDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sqlsb = new StringBuilder();
            // Derived table b turns SO and RI flow rows into totals per order_man and month.
            // CONVERT style 120 gives yyyy-mm-dd, and VARCHAR(7) keeps yyyy-mm to match
            // t.year_month. Rows with db_no '+' add -sheet_amt and '-' rows add sheet_amt; any
            // other db_no leaves the CASE NULL, which SUM skips. The left join keeps targets with
            // no sales, and isnull makes their sums 0. Percent is actual/target*100 as text plus
            // '%': 1500 against 2000 gives 75 followed by '%'. A zero target yields the text
            // '0.00' instead of dividing.
            sqlsb.Append("select t.year_month,t.code_id,c.oper_name as code_name,t.sale_amt as target_sale_amt,t.profit_amt as target_profit_amt,t.plan_type,\r\n                        sum(isnull(b.sale_amt,0.00)) as sale_amt,--销售金额\r\n                        case when t.sale_amt=0 then '0.00' else CONVERT(varchar(50),sum(isnull(b.sale_amt,0.00))/t.sale_amt*100)+'%'  end as target_sale_per,--销售完成率\r\n                        sum(isnull(b.profit_amt,0.00))as profit_amt,--毛利金额\r\n                        case when t.profit_amt=0 then '0.00' else CONVERT(varchar(50),sum(isnull(b.profit_amt,0.00))/t.profit_amt*100)+'%'  end as target_profit_per--毛利完成率\r\n                        from t_da_sale_target t\r\n                        left join \r\n                        (Select CONVERT(VARCHAR(7),oper_date,120)as oper_date,order_man, \r\n                        SUM(CASE db_no WHEN '+' THEN -sheet_amt   --出库(销售)\r\n                        WHEN '-' THEN sheet_amt    --入库（退货）\r\n                        END)as sale_amt,\r\n                        SUM(profit_amt)as profit_amt \r\n                        from t_im_flow d\r\n                        where trans_no in('SO','RI') \r\n                        group by order_man,CONVERT(VARCHAR(7),oper_date,120)\r\n                        )b \r\n                        on b.order_man = t.code_id and t.year_month=b.oper_date\r\n                        inner join t_sys_operator c on t.code_id=c.oper_id\r\n                        where t.plan_type='4'\r\n                        and t.time_type='0' {0}\r\n                        group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.oper_name,t.profit_amt\r\n                         ");

            StringBuilder appendSql = new StringBuilder();

            // A filter is added only when the key exists and its trimmed text is non-empty.
            // GetParams repeats the identical test, so each placeholder and its parameter appear
            // together.
            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                appendSql.Append(" AND t.year_month=@oper_date");
            }


            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                appendSql.Append(" AND t.code_id=@oper_id");
            }

            // Operator 1001 gets no branch restriction. Others are restricted when their branch is
            // not 0000, or when it is 0000 and isAreaLogin is true.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // The GetGrantBranch text is inserted as-is inside IN(...), compared with
                        // the first four characters of the operator's branch_no.
                        appendSql.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                    }
                    else
                    {
                        // With an empty grant list the false condition 1=2 returns no rows instead
                        // of leaving the report unrestricted.
                        appendSql.Append(" AND 1=2");
                    }
                }
            }

            var appendsql = appendSql.ToString();
            // string.Format fills the single {0} slot with the collected filters; the query text
            // holds no other braces, so this pass succeeds.
            var sqlstr = string.Format(sqlsb.ToString(), appendsql);
            return sqlstr;
        }
        protected override string GetSumSqlString()
        {
            // These names are the aliases the report query defines, so renaming an alias there
            // breaks these totals.
            return "sum(target_sale_amt) as target_sale_amt,sum(sale_amt) as sale_amt,sum(target_profit_amt) as target_profit_amt,sum(profit_amt) as profit_amt ";
        }
        protected override string GetDefaultSort()
        {
            // Sort text over the query's code_id column, used when no other order is given.
            return "code_id desc";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();

            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                // The value is trimmed exactly as in the test, so the parameter carries the text
                // that was checked.
                ps.Add(new SqlParameter("@oper_date",conditions["oper_date"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()));
            }
            return ps;
        }
    }
}
