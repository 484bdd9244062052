/*
 * Builds the query, parameters, totals expression and default sort for a report of stored-value
 * activity per member card. GetSqlString fills two slots in one SQL template: member filters go
 * into the outer WHERE, and date filters go inside the dated subqueries. GetParams must add a
 * parameter for every LIKE filter GetSqlString appends, using the same key-present-and-not-blank
 * test, or the query names a parameter it never receives. The date parameters are always added.
 * The operator and store arguments decide whether a store restriction is added at all.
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
    /// <summary>
    /// Properties match the column aliases of the select. card_type receives the type name from
    /// t_rm_vip_type, not the type id, and card_status receives the text mapped from the status
    /// code.
    /// </summary>
    public class RptSaveCardPaysumVipDTO : BaseReportDTO
    {
        public string card_type { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string card_status { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string vip_name { get; set; }
        public string vip_tel { get; set; }
        public string oper_id { get; set; }
        /// <summary>
        /// consum_amt multiplies each amount by db_flag, so oper_type 4 rows with db_flag 1 add and
        /// oper_type 7 rows with db_flag -1 subtract; e.g. top-ups of 300 and a type 7 row of 50
        /// give 250.
        /// </summary>
        public decimal? consum_amt { get; set; }
        /// <summary>
        /// cons_amt adds rows with the first oper_des value and subtracts rows with the second,
        /// treating null amounts as 0; e.g. 120 and 20 give 100.
        /// </summary>
        public decimal? cons_amt { get; set; }
        /// <summary>
        /// settle_amt is the sum of oper_type 4, 6, G and H amounts minus oper_type 5 and 7
        /// amounts, e.g. 500 in and 180 out give 320.
        /// </summary>
        public decimal? settle_amt { get; set; }
        public decimal? real_amt { get; set; }
        
    }
    /// <summary>
    /// Sums stored-value activity per member card for card types with saving_flag 1, filtered by
    /// card and store conditions and date range.
    /// </summary>
    public class RptSaveCardPaysumVipAppService : BaseReportAppService<RptSaveCardPaysumVipDTO>
    {
        
        
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} filters the member rows; {1} holds only the date range and goes into the top-up,
            // spending and real-amount subqueries. settle_amt has no date filter and is always the
            // card's whole balance history.
            string strSql = @"SELECT t_rm_vip_info.card_id,   
                                     t_rm_vip_info.card_no,   
                                      (select type_name from t_rm_vip_type where t_rm_vip_type.type_id = t_rm_vip_info.card_type) as card_type,   
                                     dbo.fn_getName_Tel_Show('0',t_rm_vip_info.vip_name) as vip_name,   
                                     (case t_rm_vip_info.card_status when '0' then '正常' when '1' then '无效' when '2' then '挂失' when '3' then '作废' else '黑名单' end) as card_status,   
                                     dbo.fn_get_oper_name(t_rm_vip_info.oper_id) as oper_id,   
                                     dbo.fn_getName_Tel_Show('1',t_rm_vip_info.vip_tel) as vip_tel,
                                     branch_no = t_rm_vip_info.branch_no,
                                     branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = t_rm_vip_info.branch_no),
			                            (select isnull(sum(t_rm_vip_savelist.consum_amt*db_flag),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) and
					                              ((t_rm_vip_savelist.oper_type = '4' and db_flag=1) or (t_rm_vip_savelist.oper_type = '7'  and db_flag=-1))
                           {1}
                                                  ) as consum_amt,  --db_flag=1 储存卡返还的不算作充值
			                             (select isnull(sum(case t_rm_vip_savelist.oper_des when '储值卡消费' then isnull(t_rm_vip_savelist.consum_amt,0) else -1*isnull(t_rm_vip_savelist.consum_amt,0) end),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) and
			                                   ( t_rm_vip_savelist.oper_des='储值卡消费' or t_rm_vip_savelist.oper_des='储值卡金额返还')
					                             --( t_rm_vip_savelist.oper_type = '5' or (t_rm_vip_savelist.oper_type = '4' and t_rm_vip_savelist.db_flag='-1')) 
					                              {1} ) as cons_amt,
                                   ((select isnull(sum(t_rm_vip_savelist.consum_amt),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) and ( t_rm_vip_savelist.oper_type = '4' or   t_rm_vip_savelist.oper_type = '6' or 
			 			                            t_rm_vip_savelist.oper_type = 'G' or
           			                            t_rm_vip_savelist.oper_type = 'H') ) - (select isnull(sum(t_rm_vip_savelist.consum_amt),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) and
					                             ( t_rm_vip_savelist.oper_type = '5'  or t_rm_vip_savelist.oper_type = '7'  )  ) ) as settle_amt,

                                     (select isnull(sum(t_rm_vip_savelist.real_amt),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) and
					                              t_rm_vip_savelist.oper_type = '4' 
                	                           {1} ) as real_amt

                                FROM t_rm_vip_info   
	                            where ( t_rm_vip_info.card_type in (select type_id from t_rm_vip_type where saving_flag='1' ) )
			                           {0}  ";
            
            // Every member filter begins with AND, so it can follow the fixed saving_flag
            // condition in the template's WHERE without any joining logic.
            var strWhere = new StringBuilder();
            // The trailing percent sign that GetParams adds turns each of these LIKE tests into a
            // prefix match, e.g. card_id 8801 matches 880123.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND ( t_rm_vip_info.card_id like @card_id )");
            }
            // The ALL value reaches this LIKE as a bare percent sign from GetParams, so it adds no
            // real restriction.
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND  ( t_rm_vip_info.card_status like @card_status ) ");
            }
            
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND ( t_rm_vip_info.card_type like @card_type ) ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // isnull turns a missing home store into an empty string so the LIKE and store
                // checks can compare it.
                strWhere.Append(" AND ( isnull(t_rm_vip_info.branch_no,'')  like @branch_no )");
            }

            // Date conditions are kept apart because they filter savelist rows inside the
            // subqueries, not the member rows.
            var sprateWhere = new StringBuilder();
            // When neither date is given, slot {1} stays empty and the subqueries cover every
            // savelist row, while GetParams still supplies the two date parameters.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sprateWhere.Append(" AND ope_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sprateWhere.Append(" AND ope_date <= @endDate ");
            }

            
            // With isNeedHead true, the granted list may include the head store. It is fetched
            // before the operator check, even though operator 1001 never uses it.
            string strBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, isNeedHead: true);
            
            // Operator 1001 skips all store restrictions below and sees every saving card.
            if (currentOperId != "1001")
            {
                // For a non-head login, an empty granted list adds 1=2, which returns no rows
                // rather than all rows.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strBranchs))
                    {
                        // Members are limited by their home store, not by where the transactions
                        // happened.
                        strWhere.AppendFormat(" AND( isnull(t_rm_vip_info.branch_no,'') IN ({0}))", strBranchs);
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // A head-store login that is not an area login gets no store condition and so
                    // sees every store's members.
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(strBranchs))
                        {
                            strWhere.AppendFormat(" AND (isnull(t_rm_vip_info.branch_no,'') IN ({0}))", strBranchs);
                        }
                        else
                        {
                            strWhere.Append(" AND 1=2");
                        }
                    }
                }
            }

            // The first builder fills {0} and the second fills {1}. An empty builder formats as
            // empty text, leaving only the template's fixed conditions.
            string sql = string.Format(strSql, strWhere, sprateWhere);

            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Sums the four amount aliases of the result rows. The text-valued columns have no
            // total.
            return "SUM(consum_amt) AS consum_amt,SUM(cons_amt) AS cons_amt,SUM(settle_amt) AS settle_amt,SUM(real_amt) AS real_amt";
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }
        
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParamList = new List<SqlParameter>() { };
            
            // Parameters are added in the same order and under the same conditions as the filters
            // in GetSqlString; the order itself does not matter to SqlParameter name binding.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                // ALL becomes a bare % so every card status matches.
                if (conditions["card_status"].ToObject<string>().Trim() == "ALL")
                {
                    // A bare percent sign matches any non-null status, so ALL lists cards of every
                    // status.
                    sqlParamList.Add(new SqlParameter("@card_status", "%"));
                }
                else
                {
                    sqlParamList.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            // These wide defaults keep @beginDate and @endDate valid when the caller gives no
            // dates or a date that converts to null.
            DateTime queryBegin = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime queryEnd = new DateTime(9999, 1, 1, 0, 0, 0);
            
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that fails to convert to a date surfaces as an exception from
                // ToObject rather than falling back to the default.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();

                if (beginDate != null)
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
                    // For an end date of today or later, the query cuts off at the supplied time
                    // instead of the day's end.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // The supplied time replaces the whole end date, so a future end date is
                        // cut back to that moment.
                        queryEnd = time.Value;
                    }
                    else
                    {
                        // An end date at midnight becomes 23:59 that day, so savelist rows from
                        // the final minute of the day are left out.
                        queryEnd = endDate.Value.AddHours(23).AddMinutes(59);
                    }

                }
            }
            sqlParamList.Add(new SqlParameter("@endDate", queryEnd));

            return sqlParamList;
        }
    }
}
