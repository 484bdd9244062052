/*
 * Builds a parameterised SQL Server query that lists each customer receivable entry not yet fully
 * settled, with its due, received, discount and outstanding amounts. It also supplies the
 * parameters, sum columns and default sort for BaseReportAppService. GetSqlString fills three
 * placeholders in one template: WHERE text for flow rows linked to t_wm_sheet_master (trans_no SO
 * or RI), WHERE text for rows linked to t_fm_charge_master (FC or RC), and a branch-permission
 * filter on the unioned rows. GetParams adds a parameter for each @name that GetSqlString writes,
 * using the same per-key test, so the two methods must be changed together.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class RptCustomerFundsQueryAccountsReceivableDetailAppService : BaseReportAppService<RptCustomerFundsQueryAccountsReceivableDetailDTO>
    {
        /// <summary>
        /// Returns the full report SQL. The condition keys beginDate, endDate, branch_no, sup_no,
        /// oper_id and memo each add a clause only when the key is present and its value is
        /// non-blank after Trim, which is the same test GetParams uses. currentBranchTradeType is
        /// not read here.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Template for string.Format. {0} and {1} take the WHERE text of the two unioned
            // branches, and {2} adds conditions on the outer alias s, so any literal brace added
            // to this SQL must be doubled. The tables are joined only through the WHERE text, so
            // dropping a join clause below leaves a cross product. UNION drops rows that are
            // identical in every column. no_pay_amt is due minus received minus discount, with a
            // NULL discount taken as 0, so 100 - 60 - NULL gives 40.
            var sql = @" 
              SELECT 
                        s.supcust_no ,
                        s.sup_name ,
                        s.should_amt , ---应收金额  
                        s.already_amt ,  ---已收金额 
                        s.sheet_amt ,
                        s.should_amt2 ,
                        ISNULL(s.already_amt2, 0) already_amt2 ,---优惠 
                        ( s.should_amt - s.already_amt
                          - ISNULL(s.already_amt2, 0) ) AS no_pay_amt ,---未收金额
                        s.voucher_no ,--单号
                        dbo.fn_get_sheet_name(LEFT(s.voucher_no, 2), '') AS sheeet_name ,
                        s.oper_date , --操作日期  
                        s.acc_date ,  ---结算日期 
                        s.pay_date ,  --付款日期
                        s.oper_name,
                        s.memo
                FROM
                (        
                SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.should_amt , ---应收金额  
                        t_fm_recpay_flow.already_amt ,  ---已收金额 
                        t_fm_recpay_flow.sheet_amt ,
                        t_fm_recpay_flow.should_amt2 ,
                        ISNULL(t_fm_recpay_flow.already_amt2, 0) already_amt2 ,---优惠 
                        ( t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt
                          - ISNULL(t_fm_recpay_flow.already_amt2, 0) ) AS no_pay_amt ,---未收金额
                        t_fm_recpay_flow.voucher_no ,--单号
                        dbo.fn_get_sheet_name(LEFT(t_fm_recpay_flow.voucher_no, 2), '') AS sheet_name ,
                        t_fm_recpay_flow.oper_date , --操作日期  
                        t_fm_recpay_flow.acc_date ,  ---结算日期 
                        t_fm_recpay_flow.pay_date ,  --付款日期
                        t_fm_recpay_flow.memo,
                        t_sys_operator.oper_name,t_fm_recpay_flow.branch_no
                FROM    t_fm_recpay_flow ,
                        t_bd_supcust_info ,
                        t_wm_sheet_master ,
                        t_sys_operator
                {0}
                UNION
                ( SELECT    t_bd_supcust_info.supcust_no ,
                            t_bd_supcust_info.sup_name ,
                            t_fm_recpay_flow.should_amt , ---应收金额  
                            t_fm_recpay_flow.already_amt ,  ---已收金额 
                            t_fm_recpay_flow.sheet_amt ,
                            t_fm_recpay_flow.should_amt2 ,
                            ISNULL(t_fm_recpay_flow.already_amt2, 0) already_amt2 ,---优惠 
                            ( t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt
                              - ISNULL(t_fm_recpay_flow.already_amt2, 0) ) AS no_pay_amt ,---未收金额
                            t_fm_recpay_flow.voucher_no ,--单号
                            dbo.fn_get_sheet_name(LEFT(t_fm_recpay_flow.voucher_no, 2), '') AS sheet_name ,
                            t_fm_recpay_flow.oper_date , --操作日期  
                            t_fm_recpay_flow.acc_date ,  ---结算日期 
                            t_fm_recpay_flow.pay_date ,  --付款日期
                            t_fm_recpay_flow.memo,
                            t_sys_operator.oper_name,t_fm_recpay_flow.branch_no
                  FROM      t_fm_recpay_flow ,
                            t_bd_supcust_info ,
                            dbo.t_fm_charge_master ,
                            t_sys_operator
                 {1}
                  
                )) AS s where 1= 1 {2}";
            var query = new StringBuilder();//存放SQL语句（往来账查询/退货往来账查询）
            var query2 = new StringBuilder();//存放SQL语句（费用往来账查询/费用退货往来账查询）
            var permission = new StringBuilder();
            // These three clauses are written before query is copied into query2, so both branches
            // get them. The last one keeps only unsettled rows: due 100 with received 60 and
            // discount 40 is dropped, while a NULL discount keeps it because 100 <> 60.
            query.Append(" AND t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no");
            query.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");
            query.Append(" AND t_fm_recpay_flow.should_amt<>t_fm_recpay_flow.already_amt +isnull(t_fm_recpay_flow.already_amt2,0)");
            // The copy is taken here. Clauses appended to query after this point reach only the
            // sheet branch, and those appended to query2 reach only the charge branch.
            query2.Append(query.ToString());
             query2.Append(" AND t_fm_recpay_flow.trans_no IN ('FC','RC')");
            query2.Append(" AND t_fm_charge_master.confirm_man = t_sys_operator.oper_id");
            query2.Append(" AND t_fm_recpay_flow.voucher_no = t_fm_charge_master.sheet_no");
            // The sheet branch keeps trans_no SO and RI. It links the confirming operator and the
            // voucher number through t_wm_sheet_master.
            query.Append(" AND t_fm_recpay_flow.trans_no IN ( 'SO', 'RI')");
            query.Append(" AND t_wm_sheet_master.confirm_man = t_sys_operator.oper_id");
            query.Append(" AND t_fm_recpay_flow.voucher_no = t_wm_sheet_master.sheet_no");
            // Each optional filter is appended to both builders so the two unioned branches stay
            // filtered alike. The date filters test oper_date, not acc_date or pay_date.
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
                // With the trailing % added in GetParams this is a prefix match, so branch_no 01
                // matches 01, 0101 and so on.
                query.Append(" AND t_fm_recpay_flow.branch_no LIKE @branch_no");
                query2.Append(" AND t_fm_recpay_flow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                query.Append(" AND t_fm_recpay_flow.supcust_no = @sup_no");
                query2.Append(" AND t_fm_recpay_flow.supcust_no = @sup_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // The operator filter uses each branch's own master table, because confirm_man
                // comes from t_wm_sheet_master in one branch and from t_fm_charge_master in the
                // other. GetParams adds a trailing %, so this is a prefix match too.
                query.Append(" AND t_wm_sheet_master.confirm_man like @oper_id ");
                query2.Append(" AND t_fm_charge_master.confirm_man like @oper_id ");
            }
            
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                query.Append(" AND t_fm_recpay_flow.memo LIKE @memo");
                query2.Append(" AND t_fm_recpay_flow.memo LIKE @memo");
            }

            // The permission filter is applied to s.branch_no of the unioned rows and compares
            // only its first four characters. On every restricted path an empty grant value adds
            // AND 1=2, which returns no rows.
            var grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch restriction. Every other operator gets one of three
            // filters, chosen by currentBranchNo and isAreaLogin.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees the branches whose branch_header equals the grant
                        // value, plus the grant branch itself when its trade_type is 1. Any other
                        // branch sees only rows whose first four characters equal the grant value.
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
            // query and query2 always hold the fixed clauses, so both WHERE texts are always
            // built. The leading 1=1 lets every appended clause begin with AND.
            var sqlWhere = query.Length > 0 ? string.Format(" WHERE 1=1 {0}", query.ToString()) : "";
            var sqlWhere2 = query2.Length > 0 ? string.Format(" WHERE 1=1 {0}", query2.ToString()) : "";
            string wsql = string.Format(sql, sqlWhere, sqlWhere2, permission.ToString());
            return wsql;
        }

        protected override string GetSumSqlString()
        {
            // Sums four columns of the outer result, each aliased back to its own column name.
            // sheet_amt and should_amt2 are not summed.
            return "SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,SUM(already_amt2) AS already_amt2,\r\n                     SUM(no_pay_amt) AS no_pay_amt";
        }

        protected override string GetDefaultSort()
        {
            // Rows are ordered by customer code by default.
            return "supcust_no";
        }

        /// <summary>
        /// Builds the SqlParameter list for the names that GetSqlString wrote, using the same
        /// presence-and-non-blank test for each key so every placeholder in the SQL has a value.
        /// time is used only for the end bound.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // When the token converts to no date, this fixed early default stays, so the bound
                // is still set.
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
                // An end day of today or later uses time when it is given, so rows after that
                // moment are left out. An earlier end day is widened to 23:59:59 of that day, so a
                // midnight value covers the whole day. This fixed far-future default stays when no
                // date converts.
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
                // The trailing % turns the branch code into a LIKE prefix pattern. sup_no below
                // stays an exact match.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                // memo also gets a trailing %, so it is a prefix match like oper_id.
                parameters.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }
    }

    /// <summary>
    /// Row shape of the detail report. Property names match the column aliases of the outer SELECT,
    /// including sheeet_name, which the outer SELECT also uses.
    /// </summary>
    public class RptCustomerFundsQueryAccountsReceivableDetailDTO : BaseReportDTO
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
        /// 单号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 单据字段名
        /// </summary>
        public string sheeet_name { get; set; }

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

        /// <summary>
        /// 结算日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? acc_date { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 付款日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
