/*
 * Builds the SQL and parameters for a salesperson target-versus-actual report. Each row pairs a
 * salesperson's target from t_da_sale_target with the actual amount summed from t_im_flow for the
 * same period. GetSqlString picks one of four templates by target_type (yearly or monthly) and
 * target_category (sales or profit). It then fills the template's {0} slot with an optional
 * salesperson filter and an access filter based on the operator and the login branch. GetParams
 * must mirror these choices: it supplies @year_month, and adds @sale_man or @sale_id only under
 * the same tests that add them to the SQL.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
namespace EVMETOR.ESHOP5.Application.Phone
{
    public class ChartSellManTargetAnalysisAppService : BasePhoneReportAppService<ChartSellManTargetAnalysisDTO>
    {
        #region 数据查询sql

        /// <summary>
        /// 获取sql
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";

            StringBuilder sbWhere=new StringBuilder ();

            // If target_type is missing or blank, no template is chosen and sql stays empty, so
            // string.Format at the end returns an empty string; GetParams throws for the same
            // input.
            sql = "";
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                // Only the value "2" selects the profit templates; any other target_category keeps
                // the sales-amount templates.
                string sale_type = conditions["target_category"].ToObject<string>().Trim();
                string target_type = conditions["target_type"].ToObject<string>().Trim();
                // Only "target_year" selects the yearly templates; every other non-blank
                // target_type falls to the monthly branch.
                if (target_type == "target_year")
                {
                // Yearly sales template: targets need plan_type '3' and time_type '1'.
                // CONVERT(VARCHAR(4), oper_date, 120) keeps only the yyyy part, so @year_month
                // must be a four-digit year. The actual value sums sheet_amt over the
                // salesperson's trans_no 'PT' rows and negates sale_way 'B': rows A 100, B 30 and
                // C 20 give 90. ISNULL turns an empty sum into 0.
                sql = @"
SELECT  
a.code_id ,
b.sale_name AS sale_man ,
a.sale_amt AS target_amt ,
ISNULL(( SELECT    SUM(CASE sale_way
                    WHEN 'A' THEN sheet_amt
                    WHEN 'B' THEN -sheet_amt
                    WHEN 'C' THEN sheet_amt
                    ELSE '0'
                END)
    FROM      dbo.t_im_flow
    where 1=1  AND a.code_id = order_man AND trans_no='PT' AND a.year_month = CONVERT(VARCHAR(4),oper_date,120) AND  CONVERT(VARCHAR(4),oper_date,120)=@year_month
),0) AS sale_amt
FROM    t_da_sale_target as a,
        t_rm_saleman as b 
        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
    where 1=1  AND b.sale_id=a.code_id AND a.plan_type='3'And (a.time_type='1' AND a.year_month=@year_month) {0}  ";
                // The profit variant replaces the whole template and reads profit_amt for both the
                // target and the flow sum, with the same sign rules.
                if (sale_type == "2")
                {
                sql = @"
SELECT  
a.code_id ,
b.sale_name AS sale_man ,
a.profit_amt AS target_amt ,
ISNULL(( SELECT    SUM(CASE sale_way
                    WHEN 'A' THEN profit_amt
                    WHEN 'B' THEN -profit_amt
                    WHEN 'C' THEN profit_amt
                    ELSE '0'
                END)
    FROM      dbo.t_im_flow
    where 1=1  AND a.code_id = order_man AND trans_no='PT' AND a.year_month = CONVERT(VARCHAR(4),oper_date,120) AND  CONVERT(VARCHAR(4),oper_date,120)=@year_month
),0) AS sale_amt
FROM    t_da_sale_target as a,
        t_rm_saleman as b 
        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
    where 1=1  AND b.sale_id=a.code_id AND a.plan_type='3'And (a.time_type='1' AND a.year_month=@year_month) {0}  ";
                }
            }else{
                // Monthly template: VARCHAR(7) keeps yyyy-mm of oper_date, so @year_month must be
                // in that form, and targets must have time_type '0'.
                sql = @"
SELECT  
a.code_id ,
b.sale_name AS sale_man ,
a.sale_amt AS target_amt,
ISNULL(( SELECT    SUM(CASE sale_way
                    WHEN 'A' THEN sheet_amt
                    WHEN 'B' THEN -sheet_amt
                    WHEN 'C' THEN sheet_amt
                    ELSE '0'
                END)
    FROM      dbo.t_im_flow
    where 1=1  AND a.code_id = order_man AND trans_no='PT' AND a.year_month = CONVERT(VARCHAR(7),oper_date,120) AND  CONVERT(VARCHAR(7),oper_date,120)=@year_month
),0) AS sale_amt
FROM    t_da_sale_target as a,
        t_rm_saleman as b 
        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
    where 1=1   AND b.sale_id=a.code_id AND a.plan_type='3' And (a.time_type='0' AND a.year_month=@year_month) {0}   ";
                if (sale_type == "2")
                {
                    sql = @"
SELECT  
a.code_id ,
b.sale_name AS sale_man ,
a.profit_amt AS target_amt,
ISNULL(( SELECT    SUM(CASE sale_way
                    WHEN 'A' THEN profit_amt
                    WHEN 'B' THEN -profit_amt
                    WHEN 'C' THEN profit_amt
                    ELSE '0'
                END)
    FROM      dbo.t_im_flow
    where 1=1  AND a.code_id = order_man AND trans_no='PT' AND a.year_month = CONVERT(VARCHAR(7),oper_date,120) AND  CONVERT(VARCHAR(7),oper_date,120)=@year_month
),0) AS sale_amt
FROM    t_da_sale_target as a,
        t_rm_saleman as b 
        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
    where 1=1   AND b.sale_id=a.code_id AND a.plan_type='3' And (a.time_type='0' AND a.year_month=@year_month) {0}   ";
                }
            }

            
            }


            // Matches sale_id. The parameter value gets a trailing % appended, so this is a
            // prefix match.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.sale_id LIKE @sale_man ");
            }
            // Operator "1001" skips this whole block, so no salesperson or branch restriction is
            // added and only the sale_man filter can apply.
            if (currentOperId != "1001")
            {
                //营业员不需要判断此权限分店
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // GetParams adds @sale_id under the same sale_flag test, so the two must stay
                    // in step.
                    sbWhere.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // The grantbranch text is concatenated into the SQL as is; the checks below
                    // treat an empty result as no access.
                    string grantbranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                    if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(grantbranch))
                        {
                            if (IsBranchHeader(currentBranchNo))
                            {
                                // A header login sees salespeople whose four-character branch
                                // prefix is headed by grantbranch, or equals grantbranch when its
                                // trade_type is '1', plus those assigned to 'ALL'.
                                sbWhere.Append(" AND (b.branch_no='ALL' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantbranch + " or (trade_type = '1' and branch_no =" + grantbranch + ")))");
                            }
                            else
                            {
                                // Any other branch login sees salespeople whose branch_no starts
                                // with grantbranch, plus those assigned to 'ALL'.
                                sbWhere.Append(" AND (left(b.branch_no,4)=" + grantbranch + " or b.branch_no='ALL') ");
                            }
                        }
                        else
                        {
                            // An always-false condition returns no rows while keeping the SQL
                            // valid.
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(grantbranch))
                        {
                            // Area login at head office: the branch prefix must be in the
                            // grantbranch list, and the next clause removes trade_type '1'
                            // branches even when listed.
                            sbWhere.Append(" AND ( left(b.branch_no,4) IN(" + grantbranch + ") or b.branch_no='ALL')");
                            sbWhere.Append(" AND left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                        {
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo == "0000")
                    {
                        //总管看不见 配送中心、调拨(发货中心、退货中心)和加工中心
                        if (!string.IsNullOrEmpty(grantbranch))
                        {
                            // Here grantbranch only decides between this filter and 1=2; its value
                            // is not put into the SQL.
                            sbWhere.Append(" AND (b.branch_no='ALL' or left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' ))");
                        }
                        else
                        {
                            sbWhere.Append(" AND 1=2");
                        }


                    }
                }
            }

     

        // Every fragment begins with AND, so it chains onto the template's WHERE; with no
        // fragments, {0} becomes empty and the template runs unfiltered.
        string sqlStr = string.Format(sql, sbWhere);
            return sqlStr;
        }


        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? now = System.DateTime.Now;
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                string target_type = conditions["target_type"].ToObject<string>().Trim();
                if (target_type == "target_year")
                {
                    // Yearly reports read the year condition and all others read month; the
                    // trimmed text must match the yyyy or yyyy-mm form that the template compares
                    // against.
                    parms.Add(new SqlParameter("@year_month", conditions["year"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
                else {
                    parms.Add(new SqlParameter("@year_month", conditions["month"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
            }
            else
            {
                throw new System.Exception("请选择要查询的目标类型！");
            }
          
                if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Size 6 makes SqlClient cut the sent value to six characters, so input of up to
                // five characters keeps the trailing % wildcard.
                parms.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id becomes an empty string, so the equality filter then compares
                // against an empty value.
                string sale_id = conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : "";
                parms.Add(new SqlParameter("@sale_id", sale_id ?? "") { SqlDbType = SqlDbType.VarChar });
            }

            return parms;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // An empty string supplies no default sort column.
            return String.Empty;
        }
        #endregion
    }


}
