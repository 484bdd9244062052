/*
 * Lists cashier operation log rows from t_rm_operator_log, with item, cashier and branch names
 * looked up per row and the oper_type code turned into display text. GetSqlString builds
 * AND-prefixed filters for date range, branch and cashier, then adds a branch restriction chosen
 * by who is logged in, and slots everything into the query after WHERE 1=1. GetParams must bind
 * exactly the parameters whose filters were added; it also widens a bare end date to the end of
 * that day. The report has no totals row and sorts by branch, then newest first.
 */
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptCashierOperLogDTO : BaseReportDTO
    {
        /// <summary>
        /// Serialization of this date goes through EvmetorDateTimeConverter, not the default JSON
        /// date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string sheet_no { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string cashier_no { get; set; }
        public string cashier_name { get; set; }
        public string oper_type { get; set; }
        public string oper_typeDesc { get; set; }
        public decimal? money { get; set; }
        public string shift { get; set; }
        public string vip_id { get; set; }
        public string card_no { get; set; }
        public string cash_no { get; set; }
        public decimal? price { get; set; }
        public string memo { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
    /// <summary>
    /// 收银员操作日志表
    /// </summary>
    public class RptCashierOperLogAppService : BaseReportAppService<RptCashierOperLogDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The memo column comes from the CASE: IN, OUT, DEL and CON get fixed texts, SAV and
            // TOT pass the stored memo through, and any other code yields NULL because the CASE
            // has no ELSE. The {0} placeholder receives the WHERE clause.
            string sqlPattern = @" select oper_date,sheet_no,isnull(item_no,'') as item_no,
                                    dbo.fn_get_item_name(isnull(item_no,'')) as item_name,
                                    cashier_no,dbo.fn_get_oper_name(cashier_no) as cashier_name,oper_type,
                                    money,isnull(shift,'') as shift,isnull(vip_id,'') as vip_id,
                                    isnull(card_no,'') as card_no,cash_no,price,
                                    --isnull(memo,'') as memo,
                                    case oper_type when 'IN' then '收银员登录' 
                                                   when 'OUT' then '收银员退出'
                                                   when 'DEL' then '删除商品'
                                                   when 'CON' then '不能连接网络'
                                                   when 'SAV' then memo
                                                   when 'TOT' then memo
                                    end as memo,
                                    branch_no,dbo.fn_get_branch_name(branch_no) as branch_name
                                    from t_rm_operator_log 
                                    {0}
                          ";

            StringBuilder sb = new StringBuilder();
            // A filter is added only when its value is non-blank after trimming, the same test
            // GetParams uses, so no parameter is referenced without being bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only the first four characters of branch_no are compared, and GetParams appends
                // %, so "00" matches any branch whose first four characters start with "00".
                sb.Append(" AND LEFT(branch_no,4) LIKE @branch_no");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND cashier_no LIKE @oper_id");
            }

            //处理连锁部门权限
            var branchRights = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips every branch restriction and sees all rows.
            if (currentOperId != "1001")
            {
                // Store users: a head store sees stores whose branch_header equals its rights
                // value, plus a trade_type 1 store with that number; any other store sees only its
                // own four-character branch. The rights value is pasted into the SQL text as is.
                if (currentBranchNo != "0000")  //门店用户
                {
                    if (!string.IsNullOrEmpty(branchRights))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchRights + " or (trade_type = '1' and branch_no =" + branchRights + ") )");
                        }
                        else
                        {
                            sb.Append(" AND left(branch_no,4)=" + branchRights);
                        }
                    }
                    else
                    {
                        // With no branch rights, the always-false 1=2 makes the report return no
                        // rows instead of all of them.
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false) //总公司区域登录
                {
                    // This branch is reached only for head-office logins with isAreaLogin true; a
                    // false value falls through to the plain head-office case below.
                    if (!String.IsNullOrEmpty(branchRights))
                    {
                        // Area login is limited to the listed branches and never shows trade_type
                        // 1 branches.
                        sb.Append(" AND left(branch_no,4) IN(" + branchRights + ")");
                        sb.Append(" AND left(branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")  //总公司登录
                {
                    if (!String.IsNullOrEmpty(branchRights))
                    {
                        // Plain head-office login hides branches whose header is not "0000" and
                        // all trade_type 1 branches.
                        sb.Append(" AND left(branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }

            // WHERE 1=1 lets every fragment begin with AND; with no fragments, the placeholder
            // gets an empty string and the query is unfiltered.
            string Parames = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string sql = string.Format(sqlPattern, Parames);
            return sql;
        }
        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,oper_date desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the lower bound falls back to 1900-01-01.
                DateTime? bt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (bt.HasValue)
                    beginDt = bt.Value;
                list.Add(new SqlParameter("@beginDate", beginDt));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? et = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (et.HasValue)
                {
                    // An end date at or after the current moment is replaced by the caller's time
                    // when one is given. Otherwise, a value with a time of day is kept, and a bare
                    // date at midnight becomes 23:59:59 of that day, so that whole day is
                    // included.
                    if (DateTime.Compare(et.Value, DateTime.Now) >= 0 && time.HasValue)
                        endDt = time.Value;
                    else
                    {
                        if (et.Value.TimeOfDay.Ticks > 0)  //不为0时
                            endDt = et.Value;
                        else
                            endDt = et.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", endDt));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trailing % gives a prefix match on the four-character branch code.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // Cashier numbers are also prefix-matched, e.g. "10" binds as "10%".
                list.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            return list;
        }
    }
}
