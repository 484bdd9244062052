/*
 * Builds the SQL and parameters for a phone chart that compares each branch's sales or
 * gross-profit target with what it actually achieved in a year or a month. GetSqlString picks one
 * of four query templates from target_type and target_category. It then fills the {0} slot with
 * filters on target code, period and the operator's visible branches. GetParams supplies the
 * @year_month and @branch_no values those filters name, reading target_type the same way so the
 * period key and its parameter agree. The DTO receives one row per target with its achieved amount
 * and ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 门店目标分析图表查询服务类
    /// </summary>
    public class ChartBranchTargetAnalysisAppservice : BasePhoneReportAppService<ChartBranchTargetAnalysisDTO>
    {
        /// <summary>
        /// Returns a query over t_da_sale_target rows with plan_type '0', joined to totals from
        /// t_da_jxc_daysum; an absent or blank target_type leaves the template empty, so the
        /// formatted result is an empty string.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlString = "";
            StringBuilder sbSql = new StringBuilder();
            sqlString = "";
            // target_category is read without a key check, so the caller must send it whenever
            // target_type is filled; any value other than "2" selects the sales-amount templates.
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                string queryType = conditions["target_category"].ToObject<string>().Trim();
                string targetType = conditions["target_type"].ToObject<string>().Trim();
                // Any target_type other than "target_year" is treated as a month query. Year
                // templates key daily rows by CONVERT(VARCHAR(4), oper_date, 120), the
                // four-character year of the style-120 date text, and keep time_type '1' targets.
                // The join uses LIKE code_id+'%', so a target on code 01 sums the rows of branches
                // 0101, 0102 and so on.
                if (targetType == "target_year")
                {
                    //查询年目标
                    sqlString = @"
                                select t.year_month,t.code_id,c.branch_name as code_name,t.plan_type,
                                t.sale_amt as target_amt,
                                sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                case when t.sale_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.sale_amt,1))  end as target_per
                                from t_da_sale_target t
                                left join 
                                (Select CONVERT(VARCHAR(4),oper_date,120)as oper_date,branch_no, 
                                sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt )as sale_amt,
                                SUM(avg_profit_amt)as profit_amt 
                                from t_da_jxc_daysum d
                                group by branch_no,CONVERT(VARCHAR(4),oper_date,120)
                                )b 
                                on b.branch_no like t.code_id+'%' and t.year_month=b.oper_date
                                inner join t_bd_branch_info c on t.code_id=c.branch_no
                                where t.plan_type='0' and t.time_type='1' {0}
                                group by t.year_month,t.code_id,t.plan_type,c.branch_name,t.sale_amt";
                    // The profit variant sums avg_profit_amt but still aliases it sale_amt, so the
                    // outer SELECT and the DTO keep the same columns; only target_amt and the
                    // divisor switch to t.profit_amt. Example: target 2000 with 1500 achieved
                    // gives target_per 0.7500. A zero target yields '0.00', which the CASE
                    // converts to decimal, and a null target fails the =0 test, divides by 1 and
                    // returns the achieved amount itself.
                    if (queryType == "2")
                    {
                        //查询年毛利目标
                        sqlString = @"
                                select t.year_month,t.code_id,c.branch_name as code_name,t.plan_type,
                                t.profit_amt as target_amt,
                                sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                case when t.profit_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.profit_amt,1))  end as target_per
                                from t_da_sale_target t
                                left join 
                                (Select CONVERT(VARCHAR(4),oper_date,120)as oper_date,branch_no, 
                                SUM(avg_profit_amt)as sale_amt 
                                from t_da_jxc_daysum d
                                group by branch_no,CONVERT(VARCHAR(4),oper_date,120)
                                )b 
                                on b.branch_no like t.code_id+'%' and t.year_month=b.oper_date
                                inner join t_bd_branch_info c on t.code_id=c.branch_no
                                where t.plan_type='0' and t.time_type='1' {0}
                                group by t.year_month,t.code_id,t.plan_type,c.branch_name,t.profit_amt";
                    }
                }
                else
                {
                    //查询月目标
                    sqlString = @"
                                select t.year_month,t.code_id,c.branch_name as code_name,t.plan_type,
                                t.sale_amt as target_amt,
                                sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                case when t.sale_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.sale_amt,1))  end as target_per
                                from t_da_sale_target t
                                left join 
                                (Select CONVERT(VARCHAR(7),oper_date,120)as oper_date,branch_no, 
                                sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt )as sale_amt,
                                SUM(avg_profit_amt)as profit_amt 
                                from t_da_jxc_daysum d
                                group by branch_no,CONVERT(VARCHAR(7),oper_date,120)
                                )b 
                                on b.branch_no like t.code_id+'%' and t.year_month=b.oper_date
                                inner join t_bd_branch_info c on t.code_id=c.branch_no
                                where t.plan_type='0' and t.time_type='0' {0}
                                group by t.year_month,t.code_id,t.plan_type,c.branch_name,t.sale_amt";
                    // Month templates cut oper_date to seven characters (yyyy-mm) and keep
                    // time_type '0' targets, so t.year_month and the month parameter must use that
                    // form.
                    if (queryType == "2")
                    {
                        //查询月毛利目标
                        sqlString = @"
                                select t.year_month,t.code_id,c.branch_name as code_name,t.plan_type,
                                t.profit_amt as target_amt,
                                sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                case when t.profit_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.profit_amt,1))  end as target_per
                                from t_da_sale_target t
                                left join 
                                (Select CONVERT(VARCHAR(7),oper_date,120)as oper_date,branch_no, 
                                SUM(avg_profit_amt)as sale_amt 
                                from t_da_jxc_daysum d
                                group by branch_no,CONVERT(VARCHAR(7),oper_date,120)
                                )b 
                                on b.branch_no like t.code_id+'%' and t.year_month=b.oper_date
                                inner join t_bd_branch_info c on t.code_id=c.branch_no
                                where t.plan_type='0' and t.time_type='0' {0}
                                group by t.year_month,t.code_id,t.plan_type,c.branch_name,t.profit_amt";
                    }
                }
            }
            // Prefix match on the target code; GetParams appends the % wildcard.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND t.code_id LIKE @branch_no ");
            }
            // Appended unconditionally because GetParams either adds @year_month or throws.
            sbSql.Append(" AND t.year_month=@year_month ");
            // This branch filter follows the same order as the salesman service, but it tests
            // t.code_id, so targets with no sales rows in the period are still reported.
            // Operator "1001" gets no branch condition at all.
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                // Three cases follow: a store login (branch not "0000"), a "0000" area login, and
                // a plain "0000" login.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // For a header branch, visibility covers the branches it heads plus itself
                        // when its trade_type is '1'. Only the first four characters of the target
                        // code are compared.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbSql.Append(" AND left(t.code_id,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                        }
                        else
                        {
                            // A non-header store sees only targets whose first four characters
                            // equal its granted branch.
                            sbSql.Append(" AND left(t.code_id,4)=" + branchNo);
                        }
                    }
                    else
                        sbSql.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // For an area login the granted value is used as an IN list, and branches with
                    // trade_type '1' are then removed from it.
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        sbSql.Append(" AND left(t.code_id,4) IN(" + branchNo + ")");
                        sbSql.Append(" AND left(t.code_id,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        sbSql.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // A plain "0000" login keeps targets whose first four characters are not a
                        // branch with a header other than "0000" or with trade_type '1'; here
                        // branchNo is only tested for emptiness.
                        sbSql.Append(" AND left(t.code_id,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        sbSql.Append(" AND 1=2");

                }
            }
            // The fragments replace {0}, which each template places after its fixed where clause,
            // so each fragment must begin with AND.
            string returnValue = string.Format(sqlString, sbSql);
            return returnValue;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                string targetType = conditions["target_type"].ToObject<string>().Trim();
                if (targetType == "target_year")
                {
                    paraList.Add(new SqlParameter("@year_month", conditions["year"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
                else
                {
                    paraList.Add(new SqlParameter("@year_month", conditions["month"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
            }
            else
            {
                throw new Exception("请选择要查询的目标类型！");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % lets the LIKE match the chosen code and every longer code
                // starting with it.
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            return paraList;
        }

        /// <summary>
        /// No default sort column is supplied.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// 门店目标分析图表查询服务类DTO
    /// </summary>
    public class ChartBranchTargetAnalysisDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// Names match the SELECT aliases; sale_amt holds achieved profit when target_category is
        /// "2".
        /// </summary>
        public string code_name { get; set; }
        public decimal? target_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? target_per { get; set; }
    }

}
