/*
 * Builds the SQL text and parameters for a gift-certificate report limited to certificates that
 * carry a member card. It uses the same query shape as the all-certificate report above: a derived
 * table of certificate, member and plan columns, optional LIKE filters, a sending-branch
 * visibility rule and an outer status test. GetParams adds a parameter for each @name that
 * GetSqlString emits, so the two methods have to stay in step. This version has no sale_flag path
 * and sorts by card first.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public class RptGiftCertificateQueryVipAppService : BaseReportAppService<RptGiftCertificateQueryVipDTO>
    {
        /// <summary>
        /// {0} is filled inside the open parenthesis of the derived table, so the last appended
        /// fragment has to close it.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Status is derived per row: a stored '2' or '3' is kept; otherwise '1' applies while
            // today is on or before the end date, and '2' applies afterwards. Comparisons use
            // yyyy-mm-dd strings, so time of day plays no part.
            var sql = @" 
             select * from 
                        ( 
                        select a.giftcert_no,(case a.gift_type when '0' then '代金券'  else (case a.gift_type when '1' then '领用券' else '折扣券' end) end) as cert_typename,a.gift_money,
                        (case status when '2' then '已终止' when '3' then '已用' 
			                                                 else 
                         (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),begin_date,121) and convert(varchar(10),end_date,121)) then '可用' 
					                                                  when (convert(varchar(10),getdate(),121)<convert(varchar(10),begin_date,121)) then '可用'
			 		                                                  else '已终止' end ) 
			                                                 end ) as cert_status,
                         (case status when '2' then '2' when '3' then '3' 
			                                                 else 
				                                                (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),begin_date,121) and convert(varchar(10),end_date,121)) then '1' 
					                                                  when (convert(varchar(10),getdate(),121)<convert(varchar(10),begin_date,121)) then '1'
                                                                       else '2' end ) 
			                                                 end ) as status,
                        a.card_id,b.vip_name,a.oper_id,dbo.fn_get_oper_name(a.oper_id) as send_opername,dbo.fn_get_branch_name(a.send_branch) as send_branchname,
                        CONVERT(varchar(10),a.begin_date,121) as begin_date,CONVERT(varchar(10),a.end_date,121) as end_date,
                        dbo.fn_get_branch_name(a.pay_branch) as pay_branchname,CONVERT(varchar(10),a.pay_date,121) as pay_date,
                        CONVERT(varchar(10),a.oper_date,121) as oper_date,
                        a.flow_no,mk.plan_no,mk.plan_name,a.send_flowno ,a.memo
                        from t_rm_gift_certificate a
                        left outer join t_rm_vip_info b on a.card_id=b.card_id
						left join t_vip_mk_plan_master as mk on mk.plan_no = a.plan_no 
            {0}";
            // The first fragment drops certificates whose card_id is null or empty, which is what
            // limits this report to card-linked certificates.
            var sbWhere = new StringBuilder();
            //组装条件
            sbWhere.Append(" AND isnull(a.card_id,'')<>''");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Only the date part is compared, so the time on the parameter does not narrow the
                // range within a day.
                sbWhere.Append(" AND  convert(varchar(10),a.oper_date,121) >=convert(varchar(10),@beginDate,121) ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND convert(varchar(10),a.oper_date,121) <= convert(varchar(10),@endDate,121) ");
            }
            if (conditions.ContainsKey("gift_type") && !string.IsNullOrEmpty(conditions["gift_type"].ToObject<string>().Trim()))
            {
                // Parameters for this and the card, certificate, branch and flow filters carry a
                // trailing %, so these are prefix matches.
                sbWhere.Append(" AND a.gift_type like @gift_type");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.card_id like  @card_id");
            }
            if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrEmpty(conditions["giftcert_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.giftcert_no like  @giftcert_no");
            }
            if (conditions.ContainsKey("send_branch") && !string.IsNullOrEmpty(conditions["send_branch"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.send_branch like @send_branch");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // @plan_no has % on both sides, so plan numbers containing the input match.
                sbWhere.Append(" AND mk.plan_no like @plan_no");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // A single input is prefix-matched against either flow column, with null treated
                // as empty.
                sbWhere.Append(" AND (isnull(a.send_flowno,'') like @flow_no or isnull(a.flow_no,'') like @flow_no)");
            }

            //如果不是管理员查询则增加只能看自己直属的会员
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // GetGrantBranch runs before this check, so it is called for operator "1001" too, but
            // its result is used only inside this block. Every other operator goes through the
            // branch rules.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    //不是总部
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees senders whose header is the granted branch, plus
                        // the granted branch itself when its trade_type is '1', comparing the
                        // first four characters of send_branch.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //总店
                            sbWhere.Append(" AND left(a.send_branch,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");    //只能看到自己下面的会员
                        }
                        else
                        {
                            // A non-header branch sees only certificates whose sending-branch code
                            // starts with the granted value.
                            sbWhere.Append(" AND left(a.send_branch,4)=" + grantBranch);    //只能看到自己下面的会员
                        }
                    }
                    else
                    {
                        // With no granted branch, 1=2 returns no rows.
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                       
                        // Under area login, the granted value is inserted verbatim as the IN list
                        // of allowed branch prefixes.
                        sbWhere.Append(" AND left(a.send_branch,4) IN(" + grantBranch + ")");    //只能看到自己下面的会员
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                      
                        // The granted value only decides whether any rows are returned; rows sent
                        // from branches whose header is not "0000" are excluded.
                        sbWhere.Append(" AND left(a.send_branch,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");    //只能看到自己下面的会员
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }

            // This must come last: it closes the derived table and filters on the computed status.
            // Because it is always present, the WHERE 1=1 prefix is always added.
            sbWhere.Append(" ) a where a.status like @status ");

            string conditionSql = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            string querySql = string.Format(sql, conditionSql);

            return querySql;

        }

        protected override string GetSumSqlString()
        {
            // Aggregate expression over gift_money, taken from the returned rows.
            return "sum(gift_money) as gift_money";
        }
        protected override string GetDefaultSort()
        {
            // Default order groups rows by card ascending, with the highest certificate number
            // first within each card.
            return "card_id asc,giftcert_no desc";
        }
        /// <summary>
        /// Parameters follow the same key and non-empty tests as GetSqlString. "status" must be
        /// present in conditions, or the indexer throws.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                // A null conversion keeps the fixed early date, so the lower bound excludes
                // nothing.
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                parms.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //如果包含了今天,直接使用时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;

                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23.00).AddMinutes(59.00).AddSeconds(59.00);
                    }

                }
                parms.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("gift_type") && !string.IsNullOrEmpty(conditions["gift_type"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@gift_type", conditions["gift_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrEmpty(conditions["giftcert_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@giftcert_no", conditions["giftcert_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("send_branch") && !string.IsNullOrEmpty(conditions["send_branch"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@send_branch", conditions["send_branch"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // Both-sided wildcards give a contains match for plan numbers.
                parms.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            // An empty status becomes "%" and matches all rows; a code such as "2" keeps only rows
            // with that derived status.
            parms.Add(new SqlParameter("@status", conditions["status"].ToObject<string>().Trim() + "%"));
            return parms;
        }
    }

    /// <summary>
    /// Same columns as the all-certificate row, listed with card_id and vip_name first. Names match
    /// the select's aliases, and dates are yyyy-mm-dd text.
    /// </summary>
    public class RptGiftCertificateQueryVipDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string vip_name { get; set; }
        public string giftcert_no { get; set; }
        public string cert_typename { get; set; }
        public decimal? gift_money { get; set; }

        public string cert_status { get; set; }
        public string oper_id { get; set; }
        public string send_opername { get; set; }
        public string send_branchname { get; set; }
        public string begin_date { get; set; }
        public string end_date { get; set; }
        public string pay_branchname { get; set; }
        public string pay_date { get; set; }
        public string oper_date { get; set; }
        public string flow_no { get; set; }
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public string send_flowno { get; set; }
        public string memo { get; set; }
    }
}
