/*
 * Builds a parameterised SQL Server query that totals unsettled customer receivables per customer
 * and confirming operator. It sums due, received, document, discount and outstanding amounts over
 * two unioned sources: flow rows linked to t_wm_sheet_master (trans_no SO or RI) and flow rows
 * linked to t_fm_charge_master (FC or RC). GetSqlString fills the template's three placeholders
 * with two WHERE texts and a permission filter that also carries the GROUP BY. GetParams supplies
 * a value for each @name the SQL uses, under the same condition tests.
 */
using Newtonsoft.Json.Linq;
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class RptCustomerFundsQueryAccountsReceivableSummaryAppService : BaseReportAppService<RptCustomerFundsQueryAccountsReceivableSummaryDTO>
    {
        /// <summary>
        /// Only beginDate, endDate, branch_no and sup_no change this SQL. The fixed join and
        /// unsettled-row clauses go into both branches before the clauses that belong to one
        /// branch.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0}, {1} and {2} are string.Format placeholders, so any literal brace added here
            // must be doubled. The inner lists include voucher_no, so under UNION two flows that
            // differ only by voucher stay separate and are both summed. SUM(ISNULL(x, 0)) returns
            // 0 when every row's value is NULL, where a plain SUM would return NULL. no_pay_amt
            // per row is due minus received minus discount: 80 - 50 - 10 gives 20.
            string sql = @" 
                        SELECT  
                        s.supcust_no ,
                        s.sup_name,
                        s.oper_name,
                        SUM(s.should_amt) should_amt, --- 应收金额 
                        SUM(s.already_amt) already_amt, ---已收金额  
                        SUM(s.sheet_amt) sheet_amt   ,  --单据金额 
                        SUM(ISNULL(s.should_amt2, 0)) should_amt2   ,  ---优惠金额 
                        SUM(ISNULL(s.already_amt2, 0)) already_amt2   ,
                        SUM(no_pay_amt) no_pay_amt--未收金额
                 FROM 
                ((SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.should_amt,
                        t_fm_recpay_flow.already_amt,
                        t_fm_recpay_flow.sheet_amt,
                        t_fm_recpay_flow.should_amt2,
                        t_fm_recpay_flow.already_amt2,
                        t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt-ISNULL(t_fm_recpay_flow.already_amt2, 0)AS no_pay_amt,
                        t_sys_operator.oper_name,
                        t_fm_recpay_flow.voucher_no,
                        t_fm_recpay_flow.branch_no
                        FROM t_fm_recpay_flow,
                        t_bd_supcust_info,
                        t_wm_sheet_master,
                        t_sys_operator
                        {0}
                        )
                        UNION (
                        SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.should_amt,
                        t_fm_recpay_flow.already_amt,
                        t_fm_recpay_flow.sheet_amt,
                        t_fm_recpay_flow.should_amt2,
                        t_fm_recpay_flow.already_amt2,
                        t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt-ISNULL(t_fm_recpay_flow.already_amt2, 0)AS no_pay_amt,
                        t_sys_operator.oper_name,
                        t_fm_recpay_flow.voucher_no,
                        t_fm_recpay_flow.branch_no
                        FROM t_fm_recpay_flow,
                        t_bd_supcust_info,
                        dbo.t_fm_charge_master,
                        t_sys_operator
                        {1}
                        ) ) AS s where 1=1 {2}";
            var query = new StringBuilder();//存放SQL语句（往来账查询/退货往来账查询）
            var query2 = new StringBuilder();//存放SQL语句（费用往来账查询/费用退货往来账查询）
            var permission = new StringBuilder();
            // Joins each flow row to its customer and keeps customer flag C. The last clause keeps
            // rows where due differs from received plus discount, so due 80, received 50 and
            // discount 30 is settled and dropped.
            query.Append(" AND t_fm_recpay_flow.supcust_no=t_bd_supcust_info.supcust_no");
            query.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");
            query.Append(" AND t_fm_recpay_flow.should_amt<>t_fm_recpay_flow.already_amt +isnull(t_fm_recpay_flow.already_amt2,0)");
            // The shared clauses are copied into query2 here. Everything appended after this goes
            // only to its own branch.
            query2.Append(query.ToString());
            query2.Append(" AND t_fm_recpay_flow.trans_no IN ('FC','RC')");
            query2.Append(" AND t_fm_charge_master.confirm_man = t_sys_operator.oper_id");
            query2.Append(" AND t_fm_recpay_flow.voucher_no = t_fm_charge_master.sheet_no");
            query.Append(" AND t_wm_sheet_master.confirm_man = t_sys_operator.oper_id");
            query.Append(" AND t_fm_recpay_flow.trans_no IN ( 'SO', 'RI')");
            query.Append(" AND t_fm_recpay_flow.voucher_no = t_wm_sheet_master.sheet_no");

            // Date, branch and customer filters are appended to both builders alike. The date
            // filters test oper_date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                query.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
                query2.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                query.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
                query2.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                query.Append(" AND t_fm_recpay_flow.branch_no LIKE @branch_no");
                query2.Append(" AND t_fm_recpay_flow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                query.Append(" AND t_fm_recpay_flow.supcust_no = @sup_no");
                query2.Append(" AND t_fm_recpay_flow.supcust_no = @sup_no");
            }
            // The permission filter is applied to the first four characters of the unioned rows'
            // branch_no. Operator 1001 is unrestricted, and an empty grant value adds AND 1=2,
            // which returns no rows.
            var grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees the branches under the grant value, plus the grant
                        // branch itself when its trade_type is 1. Other branches need an exact
                        // four-character match.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            permission.AppendFormat(" AND left(s.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            permission.AppendFormat(" AND left(s.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        permission.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false) 
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        permission.AppendFormat(" AND left(s.branch_no,4) IN({0})", grantBranch);
                    }
                    else
                    {
                        permission.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        permission.Append(" AND left(s.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' or trade_type='1') )");
                    }
                    else
                    {
                        permission.Append(" AND 1=2");
                    }
                }
            }
            // The GROUP BY is placed at the end of the {2} text, after any permission clause, so
            // it must stay the last thing appended. Grouping by oper_name gives one row per
            // customer per operator.
            permission.Append(" GROUP BY s.supcust_no,s.sup_name,s.oper_name");
            // Both builders always hold the fixed clauses, so both WHERE texts are always
            // produced.
            var sqlWhere = query.Length > 0 ? string.Format(" WHERE 1=1 {0}", query.ToString()) : "";
            var sqlWhere2 = query2.Length > 0 ? string.Format(" WHERE 1=1 {0}", query2.ToString()) : "";
            string sqlString = string.Format(sql, sqlWhere, sqlWhere2, permission.ToString());
            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            // Totals four columns over the grouped rows and keeps each column's name.
            return "SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,SUM(already_amt2) AS already_amt2,\r\n                     SUM(no_pay_amt) AS no_pay_amt";
        }

        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }

        /// <summary>
        /// Uses the same parameter rules as the detail report. Dates fall back to fixed defaults.
        /// An end day of today or later uses time when it is given, and an earlier end day becomes
        /// 23:59:59 of that day. branch_no gets a trailing % for a prefix LIKE, and sup_no stays
        /// exact.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime datetime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    datetime = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", datetime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        dateTime = time.Value;
                    else
                        dateTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                parameters.Add(new SqlParameter("@endDate", dateTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }
    }

    /// <summary>
    /// Row shape of the grouped result. Property names match the aliases of the outer SELECT.
    /// </summary>
    public class RptCustomerFundsQueryAccountsReceivableSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string supcust_no
        {
            get;
            set;
        }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name
        {
            get;
            set;
        }

        /// <summary>
        /// 操作员名
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal? should_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 已收金额
        /// </summary>
        public decimal? already_amt { get; set; }

        /// <summary>
        /// 优惠
        /// </summary>
        public decimal? already_amt2 { get; set; }

        /// <summary>
        /// 未收金额
        /// </summary>
        public decimal? no_pay_amt { get; set; }
    }
}
