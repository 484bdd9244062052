/*
 * Compares each branch's sales or profit target for one year or month with the actual figures
 * summed from daily totals, and gives the share achieved. GetSqlString chooses one of four query
 * texts and fills its {0} slot with filters built in sbSql. GetParams supplies @year_month from
 * the year or month key and an optional @branch_no. Both methods make the same target_type test,
 * and GetParams throws when target_type is missing, so the @year_month placeholder that
 * GetSqlString always appends has a parameter whenever a query can run. The permission filter is
 * written straight into the SQL text and needs no parameter.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 门店目标达成
    /// </summary>
    public class RptBranchTargetAnalysisAppservice : BasePhoneReportAppService<RptBranchTargetAnalysisDTO>
    {
        /// <summary>
        /// Picks one of four queries from target_type (year or month) and target_category ("2"
        /// means profit, anything else means sales); {0} receives the shared filters.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sqlStr = "";
            // Collects the filter text that string.Format puts into the {0} slot of whichever
            // query is chosen. The filters are added after that choice, so all four queries get
            // the same ones.
            StringBuilder sbSql = new StringBuilder();
            sqlStr = @"";
           if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
           {
               // target_category is read whenever target_type is set, so a request that leaves it
               // out throws here.
               string target_category = conditions["target_category"].ToObject<string>().Trim();
               string target_type = conditions["target_type"].ToObject<string>().Trim();
               // Only the exact text "target_year" picks the yearly queries; any other non-blank
               // value falls through to the monthly ones. In every query, a target row for code_id
               // collects the sales of all branches whose number begins with it, so a target on
               // '01' sums '0101', '0102' and so on. Actual sales are so_amt + pos_amt -
               // pos_ret_amt + pos_send_amt. The inner join to t_bd_branch_info drops targets
               // whose code_id is not a branch.
               if (target_type=="target_year")
               {
                   // Yearly targets (time_type '1') are matched to actual sales grouped by the
                   // 4-character year, e.g. '2023'.
                   sqlStr = @"
                                    select t.year_month,t.code_id,c.branch_name as code_name,t.sale_amt as target_amt,t.plan_type,sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                    case when t.sale_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.sale_amt,1))  end as target_per
                                     from t_da_sale_target t
                                    left join 
                                    (select e.branch_no,CONVERT(VARCHAR(4),e.oper_date,120)as oper_date,
                                     sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt)as sale_amt
                                     from t_da_jxc_daysum e
                                    group by e.branch_no,CONVERT(VARCHAR(4),e.oper_date,120)
                                    )b 
                                    on b.branch_no like t.code_id+'%' and t.year_month=b.oper_date
                                    inner join t_bd_branch_info c on t.code_id=c.branch_no
                                    where t.plan_type='0'
                                    and t.time_type='1' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.branch_name ";

                   // The profit version compares summed avg_profit_amt against profit_amt but
                   // keeps the column names sale_amt and target_amt, so the DTO stays the same.
                   if (target_category=="2")
                   { 
                       // This overwrites the sales text just assigned, so the profit query is used
                       // when target_category is "2". target_per is actual over target to four
                       // decimals, e.g. 1500 against a target of 2000 gives 0.7500, and it is
                       // '0.00' when the target is 0.
                       sqlStr = @"
                                    select t.year_month,t.code_id,c.branch_name as code_name,t.profit_amt as target_amt,t.plan_type,sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                    case when t.profit_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/t.profit_amt)  end as target_per
                                     from t_da_sale_target t
                                    left join 
                                    (select e.branch_no,CONVERT(VARCHAR(4),e.oper_date,120)as oper_date,
                                     sum(avg_profit_amt)as sale_amt
                                     from t_da_jxc_daysum e
                                    group by e.branch_no,CONVERT(VARCHAR(4),e.oper_date,120)
                                    )b 
                                    on b.branch_no like t.code_id+'%' and t.year_month=b.oper_date
                                    inner join t_bd_branch_info c on t.code_id=c.branch_no
                                    where t.plan_type='0'
                                    and t.time_type='1' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.profit_amt,c.branch_name ";
                   }


               }
               else
               {
                   // Monthly targets (time_type '0') are matched by the 7-character 'yyyy-mm' form
                   // of oper_date, so the month parameter must be in that form.
                   sqlStr = @"
                                    select t.year_month,t.code_id,c.branch_name as code_name,t.sale_amt as target_amt,t.plan_type,sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                    case when t.sale_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/t.sale_amt)  end as target_per
                                     from t_da_sale_target t
                                    left join 
                                    (select e.branch_no,CONVERT(VARCHAR(7),e.oper_date,120)as oper_date,
                                     sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt)as sale_amt
                                     from t_da_jxc_daysum e
                                    group by e.branch_no,CONVERT(VARCHAR(7),e.oper_date,120)
                                    )b 
                                    on b.branch_no like t.code_id+'%' and t.year_month=b.oper_date
                                    inner join t_bd_branch_info c on t.code_id=c.branch_no
                                    where t.plan_type='0'
                                    and t.time_type='0' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.branch_name ";

                   // As in the yearly case, the monthly profit text replaces the monthly sales
                   // text assigned just above; any target_category other than "2" keeps the sales
                   // query.
                   if (target_category == "2")
                   {
                       // This has the same shape as the yearly profit query, except that daily
                       // rows are grouped by 'yyyy-mm' and only time_type '0' targets are read.
                       // sum(avg_profit_amt) is still returned under the sale_amt name.
                       sqlStr = @"
                                    select t.year_month,t.code_id,c.branch_name as code_name,t.profit_amt as target_amt,t.plan_type,sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                    case when t.profit_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/t.profit_amt)  end as target_per
                                     from t_da_sale_target t
                                    left join 
                                    (select e.branch_no,CONVERT(VARCHAR(7),e.oper_date,120)as oper_date,
                                     sum(avg_profit_amt)as sale_amt
                                     from t_da_jxc_daysum e
                                    group by e.branch_no,CONVERT(VARCHAR(7),e.oper_date,120)
                                    )b 
                                    on b.branch_no like t.code_id+'%' and t.year_month=b.oper_date
                                    inner join t_bd_branch_info c on t.code_id=c.branch_no
                                    where t.plan_type='0'
                                    and t.time_type='0' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.profit_amt,c.branch_name ";
                   }


               }

           }
          

            // The branch filter matches t.code_id exactly, so it selects only that target row.
            // Sales under it are still gathered by the prefix join, e.g. a target on '0101' still
            // sums branch '010105'.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND t.code_id = @branch_no ");
            }
           //年或者月
           sbSql.Append(" AND t.year_month=@year_month ");
           //权限
            string varGrantBrn = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips every permission filter below. For other operators the checks
            // use left(t.code_id,4), the first four characters of the target code, so '010203' is
            // tested as '0102', and a code shorter than four characters is compared whole.
            if (currentOperId != "1001")
            {
                if (!currentBranchNo.Equals("0000"))
                {
                    if (!string.IsNullOrEmpty(varGrantBrn))
                    {
                        // A header branch sees targets under every branch whose branch_header is
                        // the granted value, plus the trade_type '1' branch with that number.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // These filters are placed inside the outer WHERE and test the target's
                            // t.code_id, so a target row with no sales is kept with zero
                            // achievement.
                            sbSql.Append(" AND left(t.code_id,4) IN( select branch_no from t_bd_branch_info where branch_header = " + varGrantBrn + " or (trade_type = '1' and branch_no =" + varGrantBrn + ") )");
                        }
                        else
                        {
                            // A branch that is not a header sees only targets whose first four
                            // characters equal the granted value.
                            sbSql.Append(" AND left(t.code_id,4)=" + varGrantBrn);
                        }
                    }
                    else
                    {
                        // With no granted branch, 1=2 makes the query return no rows instead of
                        // failing.
                        sbSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo.Equals("0000") && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(varGrantBrn))
                    {
                        // For an area login on branch 0000, varGrantBrn is used as an IN list, so
                        // it must hold comma-separated quoted codes. Branches with trade_type '1'
                        // are then removed, even if they were granted.
                        sbSql.Append(" AND left(t.code_id,4) IN(" + varGrantBrn + ")");

                        sbSql.Append(" AND left(t.code_id,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbSql.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo.Equals("0000"))
                {
                    if (!string.IsNullOrEmpty(varGrantBrn))
                    {
                        // Here varGrantBrn is checked for emptiness but not placed in the SQL;
                        // only the branch_header and trade_type test limits the rows.
                        sbSql.Append(" AND left(t.code_id,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbSql.Append(" AND 1=2");
                    }
                }
            }
           // If target_type is missing, sqlStr stays empty and the result is an empty string;
           // GetParams then throws before anything runs.
           var sql=string.Format(sqlStr,sbSql.ToString());
            return sql;

        }
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions)
        {
            DateTime? dtNow = DateTime.Now;
            List<SqlParameter> sqlParams = new List<SqlParameter>();
           if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
           {
               string target_type = conditions["target_type"].ToObject<string>().Trim();
               // The yearly case reads the year key and the monthly case reads the month key. A
               // request missing the key for its case throws from the dictionary indexer.
               if (target_type=="target_year")
               {
                   // The year or month value is sent as VarChar of size 8, which fits both 'yyyy'
                   // and 'yyyy-mm'.
                   sqlParams.Add(new SqlParameter("@year_month", conditions["year"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });


               }
               else
               {
                   // The month is compared as text with t.year_month and with the 'yyyy-mm' text
                   // of oper_date, so a month written without its leading zero finds no rows.
                   sqlParams.Add(new SqlParameter("@year_month", conditions["month"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });

               }
           }
           else
           {
               // target_type is required; without it the request fails with a message asking the
               // user to choose a target type.
               throw new Exception("请选择要查询的目标类型！");
           }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Sent with a size of 8, so a longer branch code is cut to its first 8 characters
                // before the exact match on t.code_id.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            return sqlParams;
        }

        /// <summary>
        /// Supplies no default sort column for this report.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

    }
}
