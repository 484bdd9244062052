/*
 * Builds the POS cashier settlement report, one row per t_rm_pos_account record with branch, area
 * and cashier names. The query has no GROUP BY, and GetSumSqlString totals only sale_amt.
 * GetSqlString adds date, branch, area, cashier, platform and branch-rights filters, and GetParams
 * supplies their @ values under identical key checks. Branch filters compare the full branch_no,
 * not a four-character prefix.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptCashierBillPOSAppService : BaseReportAppService<RptCashierBillPOSDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The LEFT JOINs keep accounts with no matching operator, branch or area. cashier_name
            // then falls back to cashier_id, and the branch and area name columns are NULL.
            // string.Format fills {0}, so any literal brace added here must be doubled.
            string strSql = @" 
                 SELECT 
                             t_bd_branch_area.branch_clsno,
                             t_bd_branch_area.branch_clsname,
                             t_rm_pos_account.flow_id,   
                             t_rm_pos_account.branch_no, 
                             branch_name = t_bd_branch_info.branch_name, 
                             t_rm_pos_account.pos_no,   
                             t_rm_pos_account.cashier_id,   
                             isnull(t_sys_operator.oper_name,t_rm_pos_account.cashier_id) as cashier_name,
                             t_rm_pos_account.oper_date,   
                             t_rm_pos_account.start_time,   
                             t_rm_pos_account.end_time,   
                             t_rm_pos_account.sale_amt,   
                             t_rm_pos_account.hand_amt,   
                             t_rm_pos_account.com_flag,
                             t_rm_pos_account.platform
                        FROM t_rm_pos_account 
                        left join t_sys_operator on t_rm_pos_account.cashier_id = t_sys_operator.oper_id
                        LEFT JOIN t_bd_branch_info ON t_bd_branch_info.branch_no = t_rm_pos_account.branch_no
                        LEFT JOIN t_bd_branch_area on t_bd_branch_area.branch_clsno = t_bd_branch_info.branch_clsno             
                        {0} ";
            StringBuilder strWhere = new StringBuilder();
            //时间范围过滤
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both bounds are inclusive. GetParams moves a bare midnight end date to 23:59:59.
                strWhere.Append(" AND t_rm_pos_account.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_pos_account.oper_date <= @endDate ");
            }
            //机构过滤
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The parameter carries a trailing %, so this matches branch numbers by prefix.
                strWhere.Append(" AND t_rm_pos_account.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Accounts whose branch has no area row become '' and never match a non-empty
                // prefix.
                strWhere.Append(" AND ISNULL(t_bd_branch_area.branch_clsno,'') LIKE @branch_clsno");
            }
            //收银员
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // Matches cashier_id by prefix, not the joined operator name.
                strWhere.Append(" AND t_rm_pos_account.cashier_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("platform") && !string.IsNullOrEmpty(conditions["platform"].ToObject<string>().Trim()))
            {
                // A NULL platform is treated as '0', so filtering on "0" also returns accounts
                // with no platform set.
                strWhere.Append(" AND ISNULL(t_rm_pos_account.platform, '0') = @platform");
            }

            //收银权限过滤
            string granBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo,true);
            // Operator "1001" gets no branch-rights filter. For any other operator, an empty
            // granted string adds 1=2 and the report is empty. granBranchNo is concatenated
            // unquoted into the SQL.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(granBranchNo))
                    {
                        // A header sees branches under the granted header, plus the granted branch
                        // when its trade_type is '1'. Otherwise only exact equality on branch_no
                        // passes.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strWhere.Append(" AND t_rm_pos_account.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + granBranchNo + " or (trade_type = '1' and branch_no =" + granBranchNo + ") )");
                        }
                        else
                        {
                            strWhere.Append(" AND t_rm_pos_account.branch_no=" + granBranchNo);
                        }
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Area login at "0000": the granted value is used as an IN list, with
                    // trade_type '1' branches removed.
                    if (!String.IsNullOrEmpty(granBranchNo))
                    {
                        strWhere.Append(" AND t_rm_pos_account.branch_no IN(" + granBranchNo + ")");
                        strWhere.Append(" AND t_rm_pos_account.branch_no NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!String.IsNullOrEmpty(granBranchNo))
                    {
                        // At "0000" without an area login, the granted value only gates this
                        // clause. The clause drops branches whose header is not '0000' or whose
                        // trade_type is '1'.
                        strWhere.Append(" AND t_rm_pos_account.branch_no NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
            }
            // Fragments start with " AND", hence "WHERE 1=1". strWhere stays empty only for
            // operator 1001 with no conditions, and then the query runs with no WHERE.
            var where = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";

            //格式化sql
            string sql = string.Format(strSql, where);
            return sql;
        }

        protected override string GetSumSqlString()
        {
            return "SUM(sale_amt) AS sale_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Guards mirror GetSqlString so each referenced @ name gets a value. time is an optional
        /// cutoff for end dates that are not in the past.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                listParams.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // At or after now, the end date uses time if given. Otherwise a time of day is
                // kept, and a midnight date becomes 23:59:59 that day. A null token gives a
                // far-future bound.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //如果结束日期不早于当前时间,就取传入的时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            endTime = endDate.Value;
                        }
                        else
                        {
                            endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                listParams.Add(new SqlParameter("@endDate", endTime));
            }

            //机构过滤
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //机构分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            //收银员过滤
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("platform") && !string.IsNullOrEmpty(conditions["platform"].ToObject<string>().Trim()))
            {
                // Passed trimmed and without %, to match the equality test in the SQL.
                listParams.Add(new SqlParameter("@platform", conditions["platform"].ToObject<string>().Trim()));
            }
            return listParams;
        }

    }

    /// <summary>
    /// One settlement row. The date fields are serialized with EvmetorDateTimeConverter.
    /// </summary>
    public class RptCashierBillPOSDTO : BaseReportDTO
    {
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string pos_no { get; set; }

        public string cashier_id { get; set; }

        public string cashier_name { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? start_time { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? end_time { get; set; }

        public decimal? sale_amt { get; set; }

        public string platform { get; set; }

        /// <summary>
        /// Computed from platform, not read from the query. "1" gives the online label, and any
        /// other value, null included, gives the offline label. This agrees with the SQL treating a
        /// NULL platform as '0'.
        /// </summary>
        public string account_type
        {
            get
            {
                if (platform == "1") return "线上";
                return "线下";
            }
        }
    }
}
