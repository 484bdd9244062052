/*
 * Builds per-branch stored-value card totals from t_rm_vip_savelist: top-ups, consumption net of
 * refunds, real amount received, and pay_amount as real_amt minus cons_amt. The same
 * date-and-branch filter text is placed at every {0}, so the three correlated subqueries and the
 * outer branch list share one window. GetParams always supplies @beginDate and @endDate, even when
 * the SQL does not reference them.
 */
using System;
using System.Data.SqlClient;

using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaveCardPaysumBranchDTO : BaseReportDTO
    {
        public string card_type { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string cardstatus { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? consum_amt { get; set; }
        public decimal? cons_amt { get; set; }
        public decimal? pay_amount { get; set; }
        public decimal? real_amt { get; set; }
        
    }
    public class RptSaveCardPaysumBranchAppService : BaseReportAppService<RptSaveCardPaysumBranchDTO>
    {
        
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // consum_amt adds oper_type 4 rows with db_flag 1 and subtracts oper_type 7 rows,
            // since db_flag -1 flips their sign. cons_amt counts the first oper_des value positive
            // and the second negative. With real_amt 500 and cons_amt 320, pay_amount is 180. A
            // branch is listed only if it has at least one savelist row passing the filter.
            string strSql = @"SELECT branch_no,branch_name,consum_amt,cons_amt,real_amt,real_amt-cons_amt as pay_amount  from
                      
                       ( SELECT          t_bd_branch_info.branch_no,                                            
                                      branch_name ,                                     
			                            (select isnull(sum(t_rm_vip_savelist.consum_amt*db_flag),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.branch_no=t_bd_branch_info.branch_no ) and
					                              ((t_rm_vip_savelist.oper_type = '4' and db_flag=1) or (t_rm_vip_savelist.oper_type = '7'  and db_flag=-1))
                	                        {0} 
                                                 ) as consum_amt, --db_flag=1 储存卡返还的不算作充值
			                             (select isnull(sum(case t_rm_vip_savelist.oper_des when '储值卡消费' then isnull(t_rm_vip_savelist.consum_amt,0) else -1*isnull(t_rm_vip_savelist.consum_amt,0) end),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.branch_no=t_bd_branch_info.branch_no ) and
			                                   ( t_rm_vip_savelist.oper_des='储值卡消费' or t_rm_vip_savelist.oper_des='储值卡金额返还')
					                             --( t_rm_vip_savelist.oper_type = '5' or (t_rm_vip_savelist.oper_type = '4' and t_rm_vip_savelist.db_flag='-1')) 
					                           {0}  ) as cons_amt,
                                   
                                     (select isnull(sum(t_rm_vip_savelist.real_amt),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.branch_no=t_bd_branch_info.branch_no ) and
					                              t_rm_vip_savelist.oper_type = '4' {0}  ) as real_amt
                	             FROM t_rm_vip_savelist 
                                inner join t_bd_branch_info on t_rm_vip_savelist.branch_no=t_bd_branch_info.branch_no
                                where 1=1 {0}
	                            group by  t_bd_branch_info.branch_no,branch_name) as t ";

            
            var strWhere = new StringBuilder();
            // Dates compare against the ope_date column; the values come from GetParams.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND ope_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND ope_date <= @endDate ");
            }
            
            // Unlike the goods report, the head branch is included in the granted list.
            string strBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, isNeedHead: true);
            
            if (currentOperId != "1001")
            {
                // Non-head logins are limited to their granted branches; a head login is limited
                // only when it is an area login and is otherwise unfiltered.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strBranchs))
                    {
                        // Uses IN, so the granted list may hold one or more stores for a
                        // non-head login.
                        strWhere.AppendFormat(" AND t_bd_branch_info.branch_no IN({0})", strBranchs);
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(strBranchs))
                        {
                            strWhere.AppendFormat(" AND t_bd_branch_info.branch_no IN({0})", strBranchs);
                        }
                        else
                        {
                            strWhere.Append(" AND 1=2");
                        }
                    }
                }
            }

            // Because the filter names t_bd_branch_info.branch_no, it also works inside the
            // subqueries, which correlate to the outer branch row.
            string sql = string.Format(strSql, strWhere);

            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Totals over the four amount columns, including the derived pay_amount.
            return "SUM(consum_amt) AS consum_amt,SUM(cons_amt) AS cons_amt,SUM(pay_amount) AS pay_amount,SUM(real_amt) AS real_amt";
        }

        protected override string GetDefaultSort()
        {
            // Default sort is branch_no.
            return "branch_no ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {   
            List<SqlParameter> sqlParamList = new List<SqlParameter>() { };

            // Wide defaults keep both parameters valid when no date is given.
            DateTime queryBegin = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime queryEnd = new DateTime(9999, 1, 1, 0, 0, 0);
            
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();

                if (beginDate!=null)
                {
                    queryBegin = beginDate.Value;
                }
            }
            sqlParamList.Add(new SqlParameter("@beginDate", queryBegin));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();

                if (endDate != null)
                {
                    // An end date of today or later with a supplied time ends the window at that
                    // exact time. Otherwise, for example an end date of yesterday, it ends at
                    // 23:59 of the end date.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        queryEnd = time.Value;
                    }
                    else
                    {
                        queryEnd = endDate.Value.AddHours(23).AddMinutes(59);
                    }
                    
                }
            }
            sqlParamList.Add(new SqlParameter("@endDate", queryEnd));

            return sqlParamList;
        }
    }
}
