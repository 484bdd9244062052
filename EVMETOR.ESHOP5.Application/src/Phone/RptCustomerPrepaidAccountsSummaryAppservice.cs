/*
 * Builds the customer prepayment summary: for each customer flagged 'C', it totals already_amt and
 * already_amt2 over flows whose already_amt is above zero. Flows come from two halves, one joined
 * to sales sheets (trans_no SO, RI) and one to charge sheets (FC, RC). The halves are combined
 * with UNION and then grouped by customer. GetSqlString assembles the WHERE clauses and
 * branch-access rules. GetParams supplies the placeholder values using the same presence and
 * non-blank tests, which keeps the two in step.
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
    /// 客户预存款统计APP
    /// </summary>
    public class RptCustomerPrepaidAccountsSummaryAppservice : BasePhoneReportAppService<RptCustomerPrepaidAccountsSummaryDTO>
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
            // UNION drops rows identical in all six columns. Because voucher_no and branch_no are
            // among them, two flows collapse into one only when voucher, branch, customer and both
            // amounts all match. The ISNULL in the outer SUM gives 0 rather than NULL for a
            // customer whose already_amt2 values are all null.
            string sql = @" 
                        SELECT  
                        s.supcust_no ,
                        s.sup_name,
                        SUM(s.already_amt) already_amt, ---已收金额  
                        SUM(ISNULL(s.already_amt2, 0)) already_amt2 
                 FROM 
                ((SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.already_amt,
                        t_fm_recpay_flow.already_amt2,
                        t_fm_recpay_flow.voucher_no,
                        t_fm_recpay_flow.branch_no
                        FROM t_fm_recpay_flow,
                        t_bd_supcust_info,
                        t_wm_sheet_master
                        {0}
                        )
                        UNION (
                        SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.already_amt,
                        t_fm_recpay_flow.already_amt2,
                        t_fm_recpay_flow.voucher_no,
                        t_fm_recpay_flow.branch_no
                        FROM t_fm_recpay_flow,
                        t_bd_supcust_info,
                        dbo.t_fm_charge_master
                        {1}
                        ) ) AS s where 1=1 {2}";
            // sqlWhere1 feeds the sales-sheet half, sqlWhere2 the charge-sheet half. Each fragment
            // begins with " AND" to follow "WHERE 1=1".
            StringBuilder sqlWhere1 = new StringBuilder();
            StringBuilder sqlWhere2 = new StringBuilder();
            StringBuilder sqlGroupBy = new StringBuilder();
            sqlWhere1.Append(" AND t_fm_recpay_flow.supcust_no=t_bd_supcust_info.supcust_no");
            sqlWhere1.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");
            // Only flows with a positive already_amt are summed. A flow with 0, a negative value
            // or null in already_amt is left out, because null > 0 is not true.
            sqlWhere1.Append(" AND t_fm_recpay_flow.already_amt>0");
            // The copy is taken before the half-specific joins are appended, so the charge-sheet
            // half never refers to t_wm_sheet_master, which its FROM does not list.
            sqlWhere2.Append(sqlWhere1.ToString());
            sqlWhere2.Append(" AND t_fm_recpay_flow.trans_no IN ('FC','RC')");
            sqlWhere2.Append(" AND t_fm_recpay_flow.voucher_no = t_fm_charge_master.sheet_no");
            sqlWhere1.Append(" AND t_fm_recpay_flow.trans_no IN ( 'SO', 'RI')");
            sqlWhere1.Append(" AND t_fm_recpay_flow.voucher_no = t_wm_sheet_master.sheet_no");
            // The key must be present and its trimmed value non-blank; GetParams applies the same
            // test, so @beginDate is always supplied when written here.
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
                // The % that GetParams appends turns this into a prefix match, e.g. "01" also
                // finds "0105".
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
            // Operator "1001" gets no branch restriction. Every other operator gets one of the
            // rules below, and an empty branchList in any of them becomes " AND 1=2", leaving the
            // report empty.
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
                            // For a header branch, branchList is written into the SQL text. It
                            // admits flows of branches headed by it, plus itself when its
                            // trade_type is '1'.
                            sqlWhere1.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchList);
                            sqlWhere2.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchList);

                        }
                        else
                        {
                            // A non-header branch sees only flows whose first four branch
                            // characters equal branchList.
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
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        // For "0000" with an area login, only flows inside branchList are kept. No
                        // trade_type exclusion is added here, so trade_type '1' branches listed in
                        // branchList are included.
                        sqlWhere1.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN({0})", branchList);
                        sqlWhere2.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN({0})", branchList);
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
                        // For "0000" without an area login, the content of branchList is not used.
                        // Flows are excluded when their branch has a branch_header other than
                        // '0000' or a trade_type of '1'.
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
            // Both builders are non-empty here, so each half always gets a WHERE clause.
            string sqlWhere1Str = sqlWhere1.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere1.ToString()) : "";
            string sqlWhere2Str = sqlWhere2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere2.ToString()) : "";
            // The slots are filled in order: sales-sheet WHERE, charge-sheet WHERE, GROUP BY.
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
            // Names supcust_no, a column of the outer SELECT.
            return "supcust_no";
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <returns>参数</returns>
        [Throw(ExceptionMessage = "客户预存款统计汇总表获取参数异常！")]
        protected override System.Collections.Generic.List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))  //录单开始日期
            {
                // A value that converts to null falls back to 1900-01-01.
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
                // The end falls back to 9999-01-01 only when the sent value converts to null.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tmpDate != null)
                {
                    DateTime tmp = (DateTime)tmpDate;
                    // Date-only end becomes 23:59:59 of that day, e.g. 2020-03-05 becomes
                    // 2020-03-05 23:59:59; a value with a time part is used as sent.
                    endDate = tmp.TimeOfDay == TimeSpan.Zero ? tmp.AddHours(23).AddMinutes(59).AddSeconds(59) : tmp;
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) //机构代码
            {
                // The trailing % matches the LIKE comparison in GetSqlString.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("customer") && !string.IsNullOrEmpty(conditions["customer"].ToObject<string>().Trim())) // 客户代码
            {
                // Exact match on the trimmed customer number.
                parameters.Add(new SqlParameter("@customer", conditions["customer"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim())) // 备注
            {
                parameters.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            // The list is empty when no filter was sent, matching SQL that has no placeholders.
            return parameters;
        }
        #endregion
    }
}
