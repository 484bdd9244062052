/*
 * Builds the SQL, parameters, totals and default order for a report of stored-value history rows.
 * Only five operations are kept: top-ups, batch card creation with a prepaid amount, balance
 * transferred in on card replacement, balance cleared on card replacement, and points converted to
 * stored value. GetSqlString fills the {0} slot of a fixed SELECT with a WHERE clause. GetParams
 * supplies a SqlParameter for each optional placeholder that clause can contain. Both methods test
 * the same condition keys with the same non-blank check, so a placeholder is emitted exactly when
 * its parameter is bound. RptSaveComsumSaveHisDTO carries one result row.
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
    /// <summary>
    /// 储值换卡明细
    /// </summary>
    public class RptSaveComsumSaveHisAppService : BaseReportAppService<RptSaveComsumSaveHisDTO>
    {
        /// <summary>
        /// Returns the complete report query text. The operator, branch, trade-type and area
        /// arguments are not read here, so this report adds no data-permission restriction.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // History rows are left-joined to member info and branch history, so a row with no
            // matching card or branch still appears, with null name, type or branch_name.
            // consum_amt is signed by db_flag: a db_flag of -1 with an amount of 50 yields -50.
            string sql = @"
                SELECT  a.card_id ,
                        a.card_no ,
                        c.vip_name ,
                        c.card_type ,
                        ( dbo.fn_get_card_type_name(c.card_type) ) AS type_name ,
                        a.branch_no ,
                        bd.branch_name AS branch_name ,
                        a.oper_type ,
                        a.oper_id ,
                        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
                        a.ope_date AS oper_date ,
                        a.flow_no ,
                        consum_amt = a.db_flag * a.consum_amt ,
                        a.real_amt ,
                        a.remain_amt ,
                        a.oper_des ,
                        a.memo ,
                        c.vip_spec_date1 ,
                        c.vip_spec_date2 ,
                        c.vip_spec_date3
                FROM    t_rm_vip_savelist_his a left join t_rm_vip_info c on a.card_id = c.card_id left join t_bd_branch_info_his as bd on bd.branch_no = a.branch_no 
                {0}";

            // The fixed filters come first. Null or zero amounts are dropped, and oper_des must
            // equal one of five exact labels, so a row whose label differs even slightly never
            // appears in this report.
            StringBuilder strWhere = new StringBuilder();
            strWhere.Append(" AND ISNULL(a.consum_amt, 0) <> 0");
            strWhere.Append(" AND ( a.oper_des = '储值卡充值'");
            strWhere.Append("                                    OR a.oper_des = '批量制卡(预存金额)'");
            strWhere.Append("                                    OR a.oper_des = '换卡转入余额'");
            strWhere.Append("                                    OR a.oper_des = '积分转储值'");
            strWhere.Append("                                    OR a.oper_des = '换卡余额清零'");
            strWhere.Append("                                   )");

            // Each optional filter is applied only when its key exists and its value is non-blank
            // after trimming. GetParams creates the matching parameter under the same test, so
            // changing one test without the other leaves a placeholder unbound or a parameter
            // unused.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.ope_date <= @endDate ");
            }
            // Text filters use LIKE with a trailing % added in GetParams, which makes them prefix
            // matches: a card_id of 123 matches 123, 1234 and 123A.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_id LIKE @oper_id");
            }            
            // The fixed filters are always appended, so strWhere is never empty at this point.
            // WHERE 1=1 lets every appended clause begin with AND.
            string where = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";

            string result = string.Format(sql, where);
            return result;
        }

        /// <summary>
        /// Aggregate list over the consum_amt and real_amt aliases of the SELECT. Renaming those
        /// aliases requires changing this text as well.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(consum_amt) AS consum_amt,SUM(real_amt) AS real_amt";
        }

        /// <summary>
        /// Binds values for the placeholders GetSqlString emitted. When time is given, it caps an
        /// end date that reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParam = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion yields null, the year-1900 floor is bound, so the lower bound
                // then excludes nothing.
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
                // An end date before today is widened to 23:59:59 of that day, so the whole day is
                // included. An end date of today or later becomes time when time is supplied; for
                // example, a query run at 10:15 stops at 10:15 rather than at end of day. Without
                // time it still gets 23:59:59. A null conversion keeps the year-9999 ceiling.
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
                // The value is trimmed and then given a trailing %, so LIKE matches it as a
                // prefix.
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
        /// Orders by output column names, so the rows of one card stay together.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_id asc,card_no asc";
        }
    }

    /// <summary>
    /// One report row; its property names match the query's column aliases.
    /// </summary>
    public class RptSaveComsumSaveHisDTO : BaseReportDTO
    {
        public string flow_no { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// Holds the db_flag-signed amount, so rows with a negative db_flag show as negative
        /// values.
        /// </summary>
        public Nullable<decimal> consum_amt { get; set; }
        public Nullable<decimal> real_amt { get; set; }
        public Nullable<decimal> remain_amt { get; set; }
        public string oper_des { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<System.DateTime> oper_date { get; set; }
        public string memo { get; set; }
    }
}
