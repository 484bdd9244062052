/*
 * Builds the customer receivables summary: for each customer flagged 'C', it totals the amount due
 * and the amount still open across flows that are not fully settled. GetSqlString fills a fixed
 * template with two WHERE clauses and a GROUP BY. One WHERE joins flows to sales sheets (trans_no
 * SO, RI) and the other joins them to charge sheets (FC, RC), and the outer query sums both halves
 * per customer. Optional filters and branch-access rules are appended to both clauses alike.
 * GetParams repeats the same key and non-blank tests, so every placeholder the SQL names gets a
 * value.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Text;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;

    /// <summary>
    /// 客户欠款统计APP
    /// </summary>
    public class RptCustomerAccountsPayableSummaryAppservice : BasePhoneReportAppService<RptCustomerAccountsPayableSummaryDTO>
    {
        /// <summary>
        /// 拼接sql
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前机构no</param>
        /// <param name="currentBranchTradeType">当前机构经营类型</param>
        /// <param name="isAreaLogin">是否大区登录</param>
        /// <param name="currentAreaNo">当前大区编号</param>
        /// <returns>sql语句</returns>
        protected  override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Template slots: {0} is the WHERE for sales-sheet flows, {1} the WHERE for
            // charge-sheet flows, {2} the GROUP BY. UNION ALL keeps rows identical in all four
            // columns, so two open flows for one customer with the same amounts are both summed.
            string sql = @" 
                        SELECT  
                        s.supcust_no ,
                        s.sup_name,
                        SUM(s.should_amt) should_amt, --- 应收金额 
                        SUM(no_pay_amt) no_pay_amt--未收金额
                 FROM 
                ((SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.should_amt,
                        t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt-ISNULL(t_fm_recpay_flow.already_amt2, 0)AS no_pay_amt
                        FROM t_fm_recpay_flow,
                        t_bd_supcust_info,
                        t_wm_sheet_master
                        {0}
                        )
                        UNION ALL (
                        SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.should_amt,
                        t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt-ISNULL(t_fm_recpay_flow.already_amt2, 0)AS no_pay_amt
                        FROM t_fm_recpay_flow,
                        t_bd_supcust_info,
                        dbo.t_fm_charge_master
                        {1}
                        ) ) AS s where 1=1 {2}";
            // The two builders hold the conditions for the two UNION halves. Every fragment starts
            // with " AND" so it can follow the "WHERE 1=1" added at the end.
            StringBuilder sqlWhere1 = new StringBuilder();
            StringBuilder sqlWhere2 = new StringBuilder();
            StringBuilder sqlGroupBy = new StringBuilder();
            // These shared conditions join each flow to its customer, keep only supcust_flag 'C',
            // and drop settled flows. A flow is settled when should_amt equals already_amt plus
            // already_amt2, with null counted as 0. Example: should 100, already 60, already2 40
            // is dropped; should 100, already 60, already2 null stays with 40 open.
            sqlWhere1.Append(" AND t_fm_recpay_flow.supcust_no=t_bd_supcust_info.supcust_no");
            sqlWhere1.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");
            sqlWhere1.Append(" AND t_fm_recpay_flow.should_amt<>t_fm_recpay_flow.already_amt +isnull(t_fm_recpay_flow.already_amt2,0)");
            // The copy must be taken here, after the shared conditions and before the
            // half-specific ones. Copying later would put a t_wm_sheet_master condition into the
            // charge-sheet half, whose FROM does not list that table.
            sqlWhere2.Append(sqlWhere1.ToString());
            sqlWhere2.Append(" AND t_fm_recpay_flow.trans_no IN ('FC','RC')");
            sqlWhere2.Append(" AND t_fm_recpay_flow.voucher_no = t_fm_charge_master.sheet_no");
            sqlWhere1.Append(" AND t_fm_recpay_flow.trans_no IN ( 'SO', 'RI')");
            sqlWhere1.Append(" AND t_fm_recpay_flow.voucher_no = t_wm_sheet_master.sheet_no");
            // Each optional filter is added only when its key is present and its trimmed value is
            // non-blank. GetParams uses the same test, so each @name written here has a matching
            // SqlParameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))  //录单开始日期
            {
                sqlWhere1.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
                sqlWhere2.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) //录单结束日期
            {
                sqlWhere1.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
                sqlWhere2.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) //机构代码
            {
                // @branch_no arrives from GetParams with a trailing %, which makes this a prefix
                // match: "01" matches "0101" and "0102".
                sqlWhere1.Append(" AND t_fm_recpay_flow.branch_no LIKE @branch_no");
                sqlWhere2.Append(" AND t_fm_recpay_flow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("customer") && !string.IsNullOrEmpty(conditions["customer"].ToObject<string>().Trim())) // 客户代码
            {
                sqlWhere1.Append(" AND t_fm_recpay_flow.supcust_no = @customer");
                sqlWhere2.Append(" AND t_fm_recpay_flow.supcust_no = @customer");
            }
            //机构权限
            string branchList = base.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // With currentOperId "1001", none of the branch rules below are added and flows of
            // every branch are summed. Otherwise the rule depends on currentBranchNo and
            // isAreaLogin. In each of these cases, an empty branchList becomes " AND 1=2", so the
            // report returns no rows.
            if (currentOperId != "1001")
            {
                //加盟商 
                if ((currentBranchNo != "0000"))
                {
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        //机构代码
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // For a branch that IsBranchHeader accepts, branchList is inserted
                            // into the SQL text as is. A flow's first four branch characters must
                            // then name a branch whose branch_header equals branchList, or that
                            // branch itself when its trade_type is '1'.
                            sqlWhere1.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchList);
                            sqlWhere2.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchList);

                        }
                        else
                        {
                            // For a branch that is not a header, only flows whose first four
                            // branch characters equal branchList are kept.
                            sqlWhere1.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4)={0}", branchList);
                            sqlWhere2.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4)={0}", branchList);
                        }
                    }
                    else
                    {
                        sqlWhere1.Append(" AND 1=2");
                        sqlWhere2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // For "0000" with an area login, a flow must fall inside branchList and also
                    // outside every branch with trade_type '1'.
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        sqlWhere1.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN({0})", branchList);
                        sqlWhere1.Append(" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        sqlWhere2.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN({0})", branchList);
                        sqlWhere2.Append(" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sqlWhere1.Append(" AND 1=2");
                        sqlWhere2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        // For "0000" without an area login, branchList only decides whether any
                        // rows appear; its content is not used. Flows are kept unless their branch
                        // has a branch_header other than '0000' or a trade_type of '1'.
                        sqlWhere1.Append(" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' or trade_type='1') )");
                        sqlWhere2.Append(" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' or trade_type='1') )");
                    }
                    else
                    {
                        sqlWhere1.Append(" AND 1=2");
                        sqlWhere2.Append(" AND 1=2");
                    }
                }
            }
            //分组 
            sqlGroupBy.Append(" GROUP BY s.supcust_no,s.sup_name");
            // Both builders always hold text at this point, so the WHERE is always emitted. The
            // "1=1" lets the first " AND" fragment follow it.
            string sqlWhere1Str = sqlWhere1.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere1.ToString()) : "";
            string sqlWhere2Str = sqlWhere2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere2.ToString()) : "";
            // The slots are filled in order: sales-sheet WHERE, charge-sheet WHERE, then GROUP BY,
            // which lands after the outer "where 1=1".
            string sqlStr = string.Format(sql, sqlWhere1Str, sqlWhere2Str, sqlGroupBy.ToString());
            return sqlStr;
        }

        #region 填字段

        /// <summary>
        /// 排序方式
        /// 非手机端，返回空；手机端，默认排序方式
        /// </summary>
        /// <returns>排序方式</returns>
        protected override string GetDefaultSort()
        {
            // Names supcust_no, a column the outer SELECT returns.
            return "supcust_no";
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <returns>参数</returns>
        [Throw(ExceptionMessage = "客户欠款统计汇总表获取参数异常！")]
        protected override System.Collections.Generic.List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))  //录单开始日期
            {
                // If the value converts to null, the start falls back to 1900-01-01 00:00:00, so
                // the >= test still holds a value.
                DateTime? tmpDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tmpDate.HasValue)
                {
                    beginDate = tmpDate.Value;
                }

                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) //录单结束日期
            {
                DateTime? tmpDate = conditions["endDate"].ToObject<DateTime?>();
                // 9999-01-01 is used only when the sent end date converts to null.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tmpDate != null)
                {
                    DateTime tmp = (DateTime)tmpDate;
                    // Extends a date-only end to the last second of that day, e.g. 2020-03-05
                    // 00:00:00 becomes 2020-03-05 23:59:59; a value with a time part is used as sent.
                    endDate = tmp.TimeOfDay == TimeSpan.Zero ? tmp.AddHours(23).AddMinutes(59).AddSeconds(59) : tmp;
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) //机构代码
            {
                // The trailing % pairs with the LIKE written by GetSqlString.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("customer") && !string.IsNullOrEmpty(conditions["customer"].ToObject<string>().Trim())) // 客户代码
            {
                // The customer number is trimmed and compared exactly, with no wildcard.
                parameters.Add(new SqlParameter("@customer", conditions["customer"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim())) // 备注
            {
                parameters.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            // The list is empty when no filter is sent; the SQL then contains no @ placeholders
            // either.
            return parameters;
        }
        #endregion
    }
}
