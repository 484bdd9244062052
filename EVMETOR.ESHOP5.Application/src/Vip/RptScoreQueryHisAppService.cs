/*
 * Builds the SQL for a points-history report with one row per entry in t_rm_vip_acclist_his. Each
 * row shows the signed points, the sale amount for consumption entries and the signed spend
 * recorded under the same flow number, and is returned as RptScoreQueryHisDTO. GetSqlString turns
 * the request conditions into WHERE clauses, and GetParams supplies the matching @ values, so both
 * must test each condition alike. No operator or branch scoping is applied. Date bounds are
 * inclusive, and an end date of today or later can be capped at the time passed to GetParams.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Fills the query hooks of BaseReportAppService for the points-history report.
    /// </summary>
    public class RptScoreQueryHisAppService : BaseReportAppService<RptScoreQueryHisDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptScoreQueryHisAppService() 
        {
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }
        

        /// <summary>
        /// Returns the history query. The operator, branch and area arguments are not read, so
        /// every caller gets the same rows for the same conditions.
        /// </summary>
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} is the only placeholder and takes the WHERE clause. sub_amt keeps sale_amount
            // only for the two consumption descriptions and is 0 otherwise. acc_num is multiplied
            // by db_flag, giving the signed change. consum_amt sums db_flag times consum_amt over
            // t_rm_vip_savelist_his rows with the same flow number, card and branch, and is 0 when
            // there are none.
            string sqlstring = @"
                  SELECT a.flow_id ,
                    a.card_id ,
                    a.card_no ,
                    a.card_type ,
                    ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
                    a.branch_no ,
                    b.branch_name AS branch_name ,
                    ISNULL(a.flow_no, '') AS flow_no ,
                    ( CASE a.oper_des
                        WHEN '会员消费积分' THEN ISNULL(a.sale_amount, 0)
                        WHEN '会员消费' THEN ISNULL(a.sale_amount, 0)
                        ELSE 0
                      END ) AS sub_amt ,
                    a.oper_type ,
                    a.oper_id ,
                    dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
                    a.ope_date ,
                    acc_num = a.db_flag * ISNULL(a.acc_num, 0) ,
                    a.oper_des ,
                    a.memo ,
                    ISNULL(( SELECT SUM(db_flag * consum_amt)
                             FROM   t_rm_vip_savelist_his as savelist 
                             WHERE  savelist.flow_no = a.flow_no
                                    AND savelist.card_id = a.card_id
                                    AND savelist.branch_no = a.branch_no
                           ), 0) AS consum_amt
                FROM   t_rm_vip_acclist_his a
                    LEFT JOIN t_rm_vip_info AS d ON a.card_id = d.card_id
                    left join t_bd_branch_info_his as b on b.branch_no = a.branch_no 
                {0}";
            StringBuilder sbn = new StringBuilder();
            // A date or text filter that is missing, or blank after trimming, adds nothing. Card
            // number and mobile are tested on the joined card table d. With either filter, an
            // entry whose card_id has no card row is dropped despite the LEFT JOIN.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbn.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbn.Append(" AND a.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbn.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbn.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbn.Append(" AND a.branch_no LIKE @branch_no");
            }
            // Maps the oper_type code to type and description tests, and codes other than 2, 3, 4,
            // 5 and 7 add no filter. Code 2 is type '2' without the reward and sign-in
            // descriptions, which codes 5 and 7 select on their own. Code 4 takes every type '1'
            // entry plus one description of any type.
            if (conditions.ContainsKey("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                string vipflowtype = conditions["oper_type"].ToObject<string>().Trim();
                switch (vipflowtype)
                {
                    case "2": //消费积分
                        sbn.Append(" AND (a.oper_type ='2' AND a.oper_des <> '积分奖励' AND a.oper_des <> '签到赠送积分')");
                        break;
                    case "3": //积分兑换
                        sbn.Append(" AND ( a.oper_type = '3' AND a.oper_des = '积分付款')");
                        break;
                    case "4": //减分
                        sbn.Append(" AND (a.oper_type = '1' OR  a.oper_des='兑换礼品减积分')");
                        break;
                    case "5": //积分奖励
                        sbn.Append(" AND ( a.oper_type = '2' AND a.oper_des='积分奖励')");
                        break;
                    case "7": //签到赠送积分
                        sbn.Append(" AND ( a.oper_type = '2' AND a.oper_des='签到赠送积分')");
                        break;
                    default:
                        break;
                }
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbn.Append(" AND d.mobile LIKE @mobile");
            }
            // All clauses start with AND after " WHERE 1=1". With no filters, the query lists the
            // whole history.
            string strWhere = sbn.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbn.ToString()) : "";

            string totalSql = string.Format(sqlstring, strWhere);
            return totalSql;
        }

        /// <summary>
        /// acc_num is already signed, so its sum is the net change in points.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sub_amt) AS sub_amt,SUM(acc_num) AS acc_num";
        }

        /// <summary>
        /// time caps the end date. The other conditions map to values the same way as in
        /// GetSqlString.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to null, the start falls back to a far-past date, so the
                // clause still has a value.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime tBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    tBeginDate = (DateTime)beginDate;
                }
                sqlParams.Add(new SqlParameter("@beginDate", tBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // If the token converts to null, the end falls back to a far-future date.
                DateTime tEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end day of today or later, compared with the local date, is replaced by
                    // time when time is supplied. Any other case is stretched to 23:59:59 on that
                    // day, so the whole day is included. For example, a past day D yields D
                    // 23:59:59, and today with time null also yields 23:59:59.
                    if (DateTime.Compare((DateTime)endDate,DateTime.Now.Date)>=0&& time != null)
                    {
                        tEndDate = (DateTime)time;
                    }
                    else
                    {
                        tEndDate = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", tEndDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Text values are trimmed and get a trailing % for prefix matching.
                sqlParams.Add(new SqlParameter("@branch_no", (conditions["branch_no"].ToObject<string>().Trim() +"%")));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id", ( conditions["card_id"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_no", (conditions["card_no"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@mobile", (conditions["mobile"].ToObject<string>().Trim() + "%")));
            }
          
            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            // Keeps each card's entries together. Entries within one card have no set order.
            return "card_id asc,card_no asc";
        }


    }

    /// <summary>
    /// One history row, whose property names match the aliases selected in GetSqlString. ope_date
    /// is written to JSON through EvmetorDateTimeConverter.
    /// </summary>
    public class RptScoreQueryHisDTO : BaseReportDTO
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        ///营业金额 
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 积分
        /// </summary>
        public decimal? acc_num { get; set; }
        /// <summary>
        /// 说明
        /// </summary>
        public string oper_des { get; set; }
        /// <summary>
        /// 规则
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? ope_date { get; set; }
        /// <summary>
        /// 发卡营业部
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 会员店名
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
