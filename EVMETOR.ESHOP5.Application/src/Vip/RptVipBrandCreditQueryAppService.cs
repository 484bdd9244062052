/*
 * Reports the recharge credit granted to each branch in t_sys_saving_grant whose
 * begin_date..end_date contains today, with the granted amount, the recharges made in the current
 * period and the amount remaining. GetSqlString places an optional WHERE between the derived table
 * and its outer GROUP BY. GetParams always supplies @branch_no and @grant_type, using "%" when a
 * condition is blank, so whichever LIKE fragments appear have values. GetSumSqlString and
 * GetDefaultSort use the outer query's aliases.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipBrandCreditQueryAppService : BaseReportAppService<RptVipBrandCreditQueryDTO>
    {
        #region override
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The first inner query sums, for each active grant, the savelist rows of the same
            // branch whose oper_des is one of two recharge descriptions and whose ope_date lies in
            // the grant's current period. For grant_type 'm' that period is this month, ending on
            // its last day at 23:59:59 (one month past the 1st, minus a day); for 's' it is this
            // quarter; for anything else it is this year. For example, in month 8 the quarter test
            // picks 07-01 00:00:00 through 09-30 23:59:59.
            const string sql = @"select   a.branch_no,dbo.fn_get_branch_name(a.branch_no) as branch_name,
                         a.grant_amt,SUM(a.consum_amt) as consum_amt,a.grant_amt-sum(a.consum_amt) as remain_amt,
                         (case a.grant_type when 'm' then '按月度' when 's' then '按季度' else '按年度' end) as grant_type,
                         a.begin_date,a.end_date 
                        from (                         
                        select   a.branch_no,
                                                 a.grant_amt,sum(aa.consum_amt) as consum_amt,
                                                 a.grant_type,
                                                 a.begin_date,a.end_date 
                                                 from t_sys_saving_grant a inner join t_rm_vip_savelist aa
						                          on ( aa.oper_des  = '储值卡充值' or aa.oper_des  = '储值卡批量充值' )
                                                        and aa.branch_no=a.branch_no
                                                        and aa.ope_date >= (case a.grant_type when 'm' then CAST(  CONVERT(char(7),getdate(),121)+'-01 00:00:00' as datetime )
                                                                when 's' then (case when datepart( mm,GETDATE()) > 9 
		                                                                        then CAST(  CONVERT(char(4),getdate(),121)+'-10-01 00:00:00' as datetime )
			                                                                        when datepart( mm,GETDATE()) > 6 
		                                                                        then CAST(  CONVERT(char(4),getdate(),121)+'-07-01 00:00:00' as datetime )
			                                                                        when datepart( mm,GETDATE()) > 3 
		                                                                        then CAST(  CONVERT(char(4),getdate(),121)+'-04-01 00:00:00' as datetime )
		                                                                        else CAST(  CONVERT(char(4),getdate(),121)+'-01-01 00:00:00' as datetime )
		                                                                        end)
                                                                else  CAST(  CONVERT(char(4),getdate(),121)+'-01-01 00:00:00' as datetime )
                                                            end
                                                         ) 
                                                        and aa.ope_date <= (case a.grant_type when 'm' then dateadd(d,-1,dateadd(m,1,CAST(  CONVERT(char(7),getdate(),121)+'-01 23:59:59' as datetime )))
                                                                when 's' then (case when datepart( mm,GETDATE()) > 9 
		                                                                        then CAST(  CONVERT(char(4),getdate(),121)+'-12-31 23:59:59' as datetime )
			                                                                        when datepart( mm,GETDATE()) > 6 
		                                                                        then CAST(  CONVERT(char(4),getdate(),121)+'-09-30 23:59:59' as datetime )
			                                                                        when datepart( mm,GETDATE()) > 3 
		                                                                        then CAST(  CONVERT(char(4),getdate(),121)+'-06-30 23:59:59' as datetime )
		                                                                        else CAST(  CONVERT(char(4),getdate(),121)+'-03-31 23:59:59' as datetime )
		                                                                        end)
                                                                else  CAST(  CONVERT(char(4),getdate(),121)+'-12-31 23:59:59' as datetime )
                                                            end
                                                         )   
                          where       CAST(  CONVERT(char(10),getdate(),121)+' 00:00:00' as datetime )   between  a.begin_date and a.end_date                       
                          group by    a.branch_no,a.grant_amt,a.grant_type,a.begin_date,a.end_date            
                          union all  
                          select   a.branch_no,
                                                 a.grant_amt,0 as consum_amt,
                                                 a.grant_type,
                                                 a.begin_date,a.end_date 
                                                 from t_sys_saving_grant a     
                         where       CAST(  CONVERT(char(10),getdate(),121)+' 00:00:00' as datetime )   between  a.begin_date and a.end_date  
                         ) a  
                         {0}
                         group by    a.branch_no,a.grant_amt,a.grant_type,a.begin_date,a.end_date  
                        ";
           

            StringBuilder whereBuilder = new StringBuilder();
            #region 发卡机构
            // The branch is matched by prefix, because GetParams appends "%".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.branch_no LIKE @branch_no");
            }
            #endregion
            #region 授信类型
            // This filter is applied inside the derived table, so it matches the stored code ('m',
            // 's' and so on), not the label in the output column.
            if (conditions.ContainsKey("grant_type") && !string.IsNullOrEmpty(conditions["grant_type"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.grant_type LIKE @grant_type");
            }
            #endregion
            // The last argument is true here. The result is used only for operators other than
            // "1001".
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001")
            {
                // This amounts to "branch not '0000', or an area login"; branch "0000" without an
                // area login sees every branch. A restricted operator sees only branches whose
                // first four characters are in grantBranch, and an empty list gives "1=2", which
                // returns no rows.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereBuilder.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                    }
                }
            }
            #region 授信类型2
            //授信类型 t_sys_saving_grant,按月度m,按季度s，年度 y
            var whereStr = whereBuilder.Length > 0 ? String.Format(" WHERE 1=1 {0} ", whereBuilder.ToString()) : "";

            // {0} falls after both union parts, so filters apply before the outer GROUP BY. The
            // second part lists every active grant with consum_amt 0, so a grant with no recharges
            // still appears, and because grant_amt is a grouping key it is never doubled. Example:
            // a grant of 10000 with recharges of 3000 and 2500 this quarter gives consum_amt 5500
            // and remain_amt 4500.
            var sqlString = string.Format(sql, whereStr);
            return sqlString;
            #endregion
        }

        protected override string GetSumSqlString()
        {
            // The remain_amt total equals the grant_amt total minus the consum_amt total.
            return @"SUM(grant_amt) AS grant_amt,SUM(consum_amt) AS consum_amt,SUM(remain_amt) AS remain_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Both parameters are always added, with "%" matching anything when the condition is
            // blank, although the SQL refers to each one only when its condition is set.
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paras.Add(new SqlParameter("@branch_no", "%"));
            }
            if (conditions.ContainsKey("grant_type") && !string.IsNullOrEmpty(conditions["grant_type"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@grant_type", conditions["grant_type"].ToObject<string>().Trim() + "%"));
            }else
            {
                paras.Add(new SqlParameter("@grant_type","%"));
            }
            return paras;
        }

        protected override string GetDefaultSort()
        {
            return @"branch_no asc";
        }

        #endregion
    }

    /// <summary>
    /// Row of the credit report. grant_type holds the period label produced by the CASE, not the
    /// stored code.
    /// </summary>
    public class RptVipBrandCreditQueryDTO : BaseReportDTO
    {

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string grant_type { get; set; }

        public decimal? grant_amt { get; set; }

        public decimal? consum_amt { get; set; }

        public decimal? remain_amt { get; set; }

        public DateTime? begin_date { get; set; }

        public DateTime? end_date { get; set; }
    }
}
