/*
 * Builds the query, parameters, total and default order for a report of stored-value spending
 * history. It joins member info to stored-value history rows and keeps only consumption and
 * amount-return operations. GetSqlString fills the {0} slot of a fixed SELECT with a WHERE clause.
 * GetParams binds each optional placeholder under the same key test, so the two methods must be
 * edited together. Returns appear as negative cons_amt, so the summed total is spending net of
 * returns. RptSavePayDetailHisDTO carries one row.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSavePayDetailHisAppService : BaseReportAppService<RptSavePayDetailHisDTO>
    {
        /// <summary>
        /// The operator, branch, trade-type and area arguments are not read, so no data-permission
        /// filter is added.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner join drops history rows whose card_id has no member record. The branch
            // history join is a left join, so an unmatched branch_no only leaves branch_name null.
            // cons_amt keeps a consumption positive and negates every other label: a return of 30
            // shows as -30, and a null amount becomes 0. memo carries oper_des.
            string sql = @"
                 SELECT  a.card_id ,
                        a.card_no ,
                        a.vip_name ,
                        b.branch_no AS branch_no ,
                        bd.branch_name AS branch_name ,
                        a.card_type ,
                        ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
                        b.flow_no ,
                        ( CASE b.oper_des
                            WHEN '储值卡消费' THEN ISNULL(b.consum_amt, 0)
                            ELSE -1 * ISNULL(b.consum_amt, 0)
                          END ) AS cons_amt ,
                        b.oper_id ,
                        b.ope_date AS oper_date ,
                        b.oper_des AS memo
                FROM    t_rm_vip_info a inner join t_rm_vip_savelist_his b on a.card_id = b.card_id left join t_bd_branch_info_his as bd on bd.branch_no = b.branch_no  
                {0}";

            StringBuilder strWhere = new StringBuilder();
            // Only these two labels reach cons_amt's CASE. Any label added here would also be
            // negated, because every label other than consumption takes the ELSE branch.
            strWhere.Append(" AND ( b.oper_des = '储值卡消费' OR b.oper_des = '储值卡金额返还')");

            // Optional filters use the same non-blank test as GetParams. Text filters become
            // prefix LIKE matches; for example, a card_type of 01 matches 01 and 012.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.branch_no LIKE @branch_no");
            }
             
            // strWhere always holds the fixed operation filter, so a WHERE clause is always
            // produced. 1=1 lets each clause begin with AND.
            string where = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";

            string result = string.Format(sql, where);
            return result;
        }

        /// <summary>
        /// Sums the signed cons_amt alias, giving consumption minus returns: 100 spent and 30
        /// returned totals 70.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(cons_amt) AS cons_amt";
        }

        /// <summary>
        /// Parameters are added in a different order from the clauses. That causes no problem,
        /// because SqlParameter values are bound by name.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParam = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dates = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (dates.HasValue)
                {
                    beginDate = dates.Value;
                }
                sqlParam.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate1 = conditions["endDate"].ToObject<DateTime?>();
                // An end date before today is extended to 23:59:59. An end date of today or later
                // uses time when time is supplied. A null conversion keeps the year-9999 ceiling.
                DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate1.HasValue)
                {//如果查询截止日期包含了今天，那么时间为当前时间
                    if (DateTime.Compare(endDate1.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endDate1.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParam.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            return sqlParam;
        }
        /// <summary>
        /// Puts the largest consumption first; returns, being negative, sort last.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "cons_amt desc";
        }
    }

    /// <summary>
    /// One report row; its property names match the query aliases.
    /// </summary>
    public class RptSavePayDetailHisDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string flow_no { get; set; }
        public Nullable<decimal> cons_amt { get; set; }
        public string oper_id { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<System.DateTime> oper_date { get; set; }
        public string type_name { get; set; }
        public string card_id { get; set; }
        public string memo { get; set; }
    }
}
