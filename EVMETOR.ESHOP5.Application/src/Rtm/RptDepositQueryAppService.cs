/*
 * Builds a deposit report, listed by transaction flow, over sales records whose pay way is DJ or
 * RDJ. The report engine in BaseReportAppService calls GetSqlString and GetParams with the same
 * conditions dictionary. The two methods test each condition key in the same way, so every @name
 * the SQL text uses gets a matching SqlParameter. GetDefaultSort supplies the ordering column.
 * GetSumSqlString supplies the totals over columns that the query aliases. Each result row maps by
 * column name onto RptDepositQueryDTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 订金查询统计表(按流水)应用服务
    /// </summary>
    public class RptDepositQueryAppService : BaseReportAppService<RptDepositQueryDTO>
    {
        /// <summary>
        /// Builds the query text by collecting optional AND clauses into a builder and then
        /// dropping them into the {0} slot of the base query. Only parameter names appear in the
        /// text. The values are supplied separately by GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The INNER JOIN to t_rm_payflow yields one row per payment-flow record of a sales
            // flow, and sale_amt is taken from that payflow amount. pay_flag and deposit_way are
            // turned into display text by CASE, and any code not listed gives NULL. Name, contact
            // and phone pass through dbo.fn_getName_Tel_Show with the first argument '0' or '1'.
            // The text goes through string.Format, so any brace added here must be doubled.
            string sql = @"SELECT t_rm_salespe_info.flow_no,
                        t_rm_salespe_info.branch_no,
                        t_bd_branch_info.branch_name,   
                        t_rm_salespe_info.pay_way,   
                        t_bd_payment_info.pay_name,
                        dbo.fn_getName_Tel_Show('0',t_rm_salespe_info.cust_name) as cust_name,   
                        dbo.fn_getName_Tel_Show('0',t_rm_salespe_info.cust_man) as cust_man,   
                        t_rm_salespe_info.cust_addr,   
                        dbo.fn_getName_Tel_Show('1',t_rm_salespe_info.cust_tel) as cust_tel,  
                        t_rm_salespe_info.cust_other1,   
                        t_rm_salespe_info.cust_other2,   
                        t_rm_salespe_info.oper_id,   
                        t_rm_salespe_info.oper_date,   
                        t_rm_payflow.pay_amount as sale_amt,   
                        (case t_rm_salespe_info.pay_flag when '1' then '已结' when '0' then '未结' when '3' then '部分结算' end) as pay_flag,   
                        t_rm_salespe_info.pay_no,   
                        t_rm_salespe_info.pay_amt,   
                        t_rm_salespe_info.pay_oper,   
                        t_rm_salespe_info.pay_date,   
                        t_rm_salespe_info.com_flag,
                        t_rm_salespe_info.temp_cust_no,
                        case t_rm_salespe_info.pay_way when 'DJ' then '收取订金' when 'RDJ' then '返还订金' end as deposit_way
                        FROM t_rm_salespe_info
                        INNER JOIN t_bd_branch_info ON t_rm_salespe_info.branch_no = t_bd_branch_info.branch_no
                        INNER JOIN t_rm_payflow ON t_rm_salespe_info.flow_no = t_rm_payflow.flow_no
                        LEFT JOIN t_bd_payment_info ON t_rm_payflow.pay_way = t_bd_payment_info.pay_way AND t_bd_payment_info.pay_flag = '0'
                        WHERE t_rm_salespe_info.pay_way IN ('DJ', 'RDJ')
                        {0}
                ";
            // A clause is added only when its key is present and its value is not blank after
            // trimming. This is the same test GetParams uses, so a clause never refers to a
            // parameter that was not created.
            StringBuilder builder = new StringBuilder();
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin bound is inclusive, and its value is resolved in GetParams, which may
                // fall back to 1900-01-01.
                builder.Append(" AND t_rm_salespe_info.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The end bound is inclusive, and GetParams widens it to the end of the day or to
                // the supplied time.
                builder.Append(" AND t_rm_salespe_info.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("flow_no") &&
                !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // The LIKE pattern for flow_no is wrapped as %value% in GetParams, so it matches
                // anywhere in the flow number.
                builder.Append(" AND t_rm_salespe_info.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("temp_cust_no") &&
                !string.IsNullOrEmpty(conditions["temp_cust_no"].ToObject<string>().Trim()))
            {
                // For temp_cust_no, cust_man and cust_name, GetParams adds only a trailing %, so
                // these filters are prefix matches.
                builder.Append(" AND t_rm_salespe_info.temp_cust_no LIKE @temp_cust_no");
            }
            if (conditions.ContainsKey("cust_man") &&
                !string.IsNullOrEmpty(conditions["cust_man"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_salespe_info.cust_man LIKE @cust_man");
            }
            if (conditions.ContainsKey("cust_name") &&
                !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_salespe_info.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("pay_no") &&
                !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                // The pay_no pattern, like flow_no, is wrapped on both sides with %, so it is a
                // contains match.
                builder.Append(" AND t_rm_salespe_info.pay_no LIKE @pay_no");
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch_no value gets a trailing %, so entering "01" matches every branch
                // number that begins with "01".
                builder.Append(" AND t_rm_salespe_info.branch_no LIKE @branch_no");
            }
            // The branch-scope fragment from the base class is appended after the user filters,
            // using this table and column together with the caller's login context.
            string grantSql = GrantByBranch("t_rm_salespe_info", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(grantSql);
            // With no conditions filled in, {0} becomes only the grant fragment, and the pay_way
            // IN ('DJ','RDJ') filter still applies.
            var sqlString = string.Format(sql, builder.ToString());
            return sqlString;
        }
        protected override string GetDefaultSort()
        {
            // This is the column the report is ordered by when the caller gives no sort.
            return "branch_no";
        }
        /// <summary>
        /// Creates the SqlParameter values for the placeholders that GetSqlString emitted, testing
        /// each key in the same way. The time argument is used only to cap the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                // If the text cannot yield a date value, the lower bound defaults to 1900-01-01
                // 00:00:00.
                DateTime tempBeginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                {
                    tempBeginTime = beginTime.Value;
                }
                parList.Add(new SqlParameter("@beginDate", tempBeginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                // If no date value is obtained, the upper bound defaults to 9999-01-01.
                DateTime tempEndTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // An end date of today or later, when time is supplied, is replaced by that
                    // time. For example, choosing today with time at 14:30 limits the rows to
                    // those up to 14:30 today.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0
                        && time.HasValue)
                    {
                        tempEndTime = time.Value;
                    }
                    else
                    {
                        // For an earlier day D, the bound becomes D 23:59:59, so that whole day is
                        // included by the <= comparison.
                        tempEndTime = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parList.Add(new SqlParameter("@endDate", tempEndTime));
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Filter values are trimmed before the wildcard is added, so " 01 " becomes "01%".
                parList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("temp_cust_no") &&
                !string.IsNullOrEmpty(conditions["temp_cust_no"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@temp_cust_no", conditions["temp_cust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cust_name") &&
                !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cust_man") &&
                    !string.IsNullOrEmpty(conditions["cust_man"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@cust_man", conditions["cust_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("flow_no") &&
                !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // flow_no and pay_no are contains searches. For example, "123" becomes "%123%" and
                // matches 00123456.
                parList.Add(new SqlParameter("@flow_no", "%" + conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_no") &&
                !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@pay_no", "%" + conditions["pay_no"].ToObject<string>().Trim() + "%"));
            }
            return parList;
        }
        protected override string GetSumSqlString()
        {
            // These aggregates refer to the aliases sale_amt and pay_amt in the select list,
            // giving the payflow amount and the settled amount totalled over the result.
            return "SUM(sale_amt) AS sale_amt,SUM(pay_amt) AS pay_amt";
        }
    }

    /// <summary>
    /// One row of the deposit report. Property names match the query's column aliases, so each
    /// column binds by name.
    /// </summary>
    public class RptDepositQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 交易方式编码
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 交易方式名称
        /// </summary>
        public string pay_name { get; set; }

        /// <summary>
        /// 客户姓名
        /// </summary>
        public string cust_name { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string cust_man { get; set; }

        /// <summary>
        /// 客户地址
        /// </summary>
        public string cust_addr { get; set; }

        /// <summary>
        /// 联系电话
        /// </summary>
        public string cust_tel { get; set; }

        /// <summary>
        /// 备用1
        /// </summary>
        public string cust_other1 { get; set; }

        /// <summary>
        /// 备用2
        /// </summary>
        public string cust_other2 { get; set; }

        /// <summary>
        /// 经办人
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 经办日期
        /// </summary>
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 结算标志
        /// </summary>
        public string pay_flag { get; set; }

        /// <summary>
        /// 对账单编号
        /// </summary>
        public string pay_no { get; set; }

        /// <summary>
        /// 结算金额
        /// </summary>
        public decimal? pay_amt { get; set; }

        /// <summary>
        /// 对账人
        /// </summary>
        public string pay_oper { get; set; }

        /// <summary>
        /// 对账日期
        /// </summary>
        public DateTime? pay_date { get; set; }

        /// <summary>
        /// 对账标志
        /// </summary>
        public string com_flag { get; set; }

        /// <summary>
        /// 临时客户编号
        /// </summary>
        public string temp_cust_no { get; set; }

        /// <summary>
        /// This holds the CASE result: 收取订金 for pay way DJ, 返还订金 for RDJ.
        /// </summary>
        public string deposit_way { get; set; }

    }
}
