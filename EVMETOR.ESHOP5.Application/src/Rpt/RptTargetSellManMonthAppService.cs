/*
 * Builds the monthly salesman sales-target report. Each target is compared with sales and profit
 * summed from t_da_saleman_daysum per salesman and seven-character period, and the salesman's
 * branch is attached. The optional rates net_salerate and net_profitrate scale actual sales and
 * profit into the net columns and into the completion percentages. GetSqlString formats the query
 * twice, first with the rates and then with the filter text. GetParams binds the @ placeholders
 * those filters introduce, using the same key tests.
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
    public class RptTargetSellManMonthAppService : BaseReportAppService<RptTargetSellManMonthDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //出勤数比例与成本比例获取
            decimal net_salerate = 1;
            // Both rates start at 1, so amounts stay unscaled when a key is absent or blank.
            // decimal.TryParse writes 0 when text does not parse, which zeroes the net columns and
            // percentages.
            decimal net_profitrate = 1;
            if (conditions.ContainsKey("net_salerate"))
            {
                string strnet_salerate = conditions["net_salerate"].ToString().Trim();
                if (strnet_salerate.Length > 0)
                {
                    decimal.TryParse(strnet_salerate, out net_salerate);
                }
            }
            if (conditions.ContainsKey("net_profitrate"))
            {
                string strnet_profitrate = conditions["net_profitrate"].ToString().Trim();
                if (strnet_profitrate.Length > 0)
                {
                    decimal.TryParse(strnet_profitrate, out net_profitrate);
                }
            }

            StringBuilder sqlsb = new StringBuilder();
            // AppendFormat puts the rates in as literal numbers at {0} and {1}, and turns {{0}}
            // into {0} for the later filter pass. With rate 0.9, sales 2000 and target 3000,
            // net_sale_amt is 1800 and target_sale_per is 60 followed by '%'. Profit is amount
            // minus quantity times cost_price: amount 1000 with quantity 10 at cost 60 gives 400.
            // Table e adds an 'ALL' row beside real branches; a salesman with no matching branch
            // gets null branch columns.
            sqlsb.AppendFormat(@"select t.year_month,t.code_id,c.sale_name as code_name,t.sale_amt as target_sale_amt,t.profit_amt as target_profit_amt,t.plan_type,e.branch_no,e.branch_name,
sum(isnull(b.sale_amt,0.00)) as sale_amt,
sum(isnull(b.sale_amt,0.00)) * {0} as net_sale_amt,
case when t.sale_amt=0 then '0.00' else CONVERT(varchar(50),sum(isnull(b.sale_amt,0.00)) * {0}/t.sale_amt*100)+'%'  end as target_sale_per,--销售完成率
sum(isnull(b.profit_amt,0.00))as profit_amt,
sum(isnull(b.profit_amt,0.00)) * {1} as net_profit_amt,
case when t.profit_amt=0 then '0.00' else CONVERT(varchar(50),sum(isnull(b.profit_amt,0.00)) * {1}/t.profit_amt*100)+'%'  end as target_profit_per--毛利完成率
from t_da_sale_target t
left join 
(Select left(oper_date,7)as oper_date,sale_id, sum(so_amt + pos_amt-pos_ret_amt)as sale_amt,
SUM( so_amt+pos_amt - pos_ret_amt - (so_qty+pos_qty - pos_ret_qty + pos_send_qty) * cost_price ) as profit_amt
from t_da_saleman_daysum d
group by sale_id,left(d.oper_date,7)
)b 
on b.sale_id = t.code_id and t.year_month=b.oper_date
inner join t_rm_saleman c on t.code_id=c.sale_id
LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') e ON e.branch_no=c.branch_no
where t.plan_type='3'
and t.time_type='0'
{{0}}
group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.sale_name,t.profit_amt,e.branch_no,e.branch_name
", net_salerate,net_profitrate);

            StringBuilder appendSql = new StringBuilder();

            // Each filter is appended only when its key is present with non-blank trimmed text,
            // matching GetParams.
            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                appendSql.Append(" AND t.year_month=@oper_date");
            }


            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                appendSql.Append(" AND t.code_id=@oper_id");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Rows of the chosen branch pass, as do rows on the 'ALL' branch. A salesman
                // without a matching branch record has a null branch_no and drops out.
                appendSql.Append(" AND (e.branch_no=@branch_no OR e.branch_no='ALL' )");
            }

            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips this block. Others are limited when their branch is not 0000, or
            // is 0000 with isAreaLogin true.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // The first four characters of the joined branch must be in the grant
                        // list, which is inserted as-is; 'ALL' rows are exempt.
                        appendSql.Append(" AND (left(e.branch_no,4) IN(" + grantBranch + ") or e.branch_no='ALL')");
                    }
                    else
                    {
                        // No granted branches means 1=2 and an empty report.
                        appendSql.Append(" AND 1=2");
                    }
                }
            }

            var appendsql = appendSql.ToString();
            // This pass must follow AppendFormat; formatting the raw text here would meet {1} with
            // only one argument and throw a FormatException.
            var sqlstr = string.Format(sqlsb.ToString(), appendsql);
            return sqlstr;
        }
        protected override string GetSumSqlString()
        {
            // Totals cover the two net columns as well, using the aliases the query defines.
            return "sum(target_sale_amt) as target_sale_amt,sum(sale_amt) as sale_amt,sum(target_profit_amt) as target_profit_amt,sum(profit_amt) as profit_amt,sum(net_sale_amt) as net_sale_amt,sum(net_profit_amt) as net_profit_amt";
        }
        protected override string GetDefaultSort()
        {
            return "code_id desc";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();

            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@oper_date", conditions["oper_date"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // @branch_no is bound under the same test that appends its filter, so the
                // placeholder never lacks a value.
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            return ps;
        }
    }
}
