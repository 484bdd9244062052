/*
 * Produces the SQL text and parameters for a per-branch, per-fee-code summary of approved cash
 * sheets. Only detail rows on sheets whose number starts with AO add to the amount. GetSqlString
 * builds a WHERE clause from the filled conditions and the operator's branch rights, then drops it
 * into the query template. GetParams builds one SqlParameter per placeholder, and because both
 * test the same keys with the same blank check, every @name in the text gets a value.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptAoAnalysisSummaryAppSerivce : BaseReportAppService<RptAoAnalysisSummaryDTO>
    {
        /// <summary>
        /// 生成报表所需的SQL语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} slot takes the WHERE clause and the GROUP BY together. sheet_amount_out
            // signs each AO amount by inout_flag and adds zero for any other prefix: an AO row of
            // 50 with flag -1 plus a non-AO row of 80 gives -50.
            String SQLStr = @" 
               SELECT  t_fm_cash_master.branch_no ,
                       dbo.fn_get_branch_name(t_fm_cash_master.branch_no) AS branch_name ,
                       fee_code = t_fm_cash_detail.fee_code ,
                       fee_name = ( SELECT code_name
                                     FROM   t_bd_base_code
                                     WHERE  type_no = 'IN'
                                            AND code_id = t_fm_cash_detail.fee_code
                       ) ,sheet_amount_out = SUM(CASE LEFT(t_fm_cash_detail.sheet_no, 2)
                                 WHEN 'AO' THEN fee_amount*inout_flag
                                 ELSE 0
                               END) ,
                      trans_no = MAX(t_fm_cash_master.trans_no)
              FROM    t_fm_cash_master ,
                      t_fm_cash_detail
              {0}";
            StringBuilder strWhere = new StringBuilder();
            strWhere.Append(" AND t_fm_cash_master.approve_flag = '1' ");
            // The tables are listed with a comma, so this equality is the only join between them;
            // without it each master row would pair with every detail row.
            strWhere.Append(" AND t_fm_cash_master.sheet_no = t_fm_cash_detail.sheet_no");

            // A filter is added only when its key is present and not blank, the same test
            // GetParams uses, which keeps placeholders and parameters in step.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                strWhere.Append(" AND t_fm_cash_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                strWhere.Append(" AND t_fm_cash_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrWhiteSpace(conditions["branch_no"].ToObject<string>()))
            {
                strWhere.Append(" AND t_fm_cash_master.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("fee_code") && !string.IsNullOrWhiteSpace(conditions["fee_code"].ToObject<string>()))
            {
                // Like the branch test above, this is a prefix match because GetParams appends %;
                // ISNULL lets a row with no fee code be compared as an empty string.
                strWhere.Append(" AND ISNULL(t_fm_cash_detail.fee_code, '') LIKE @fee_code");
            }
            // AppendFormat places the grant string straight into the SQL text, so it must already
            // be valid SQL where it lands: one value after =, a list inside IN.
            string strgrantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips every branch restriction below.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // An empty grant string adds 1=2 in each branch below, so the report returns
                    // no rows instead of all branches.
                    if (!string.IsNullOrEmpty(strgrantBranch))
                    {
                        // A header branch sees the branches whose header equals the grant value,
                        // plus the trade type 1 branch equal to it; any other branch sees only
                        // rows whose first four branch characters equal the grant value.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            strWhere.AppendFormat(" AND left(t_fm_cash_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", strgrantBranch);
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND left(t_fm_cash_master.branch_no,4)={0}", strgrantBranch);
                        }
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }

                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(strgrantBranch))
                    {
                        strWhere.AppendFormat(" AND left(t_fm_cash_master.branch_no,4) IN({0})", strgrantBranch);
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    // Branch "0000" without area login: the grant string is only tested for
                    // emptiness, and the filter excludes every branch whose header is not "0000"
                    // and whose trade type is not 5.
                    if (!string.IsNullOrEmpty(strgrantBranch))
                    {
                        strWhere.Append(" AND left(t_fm_cash_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
            }
           
           // GROUP BY is appended to the where builder, so it must stay last; a condition appended
           // after it would land after GROUP BY.
           strWhere.Append(" group by fee_code,t_fm_cash_master.branch_no ");
         
            // strWhere always holds at least the approve flag and join tests, so the WHERE branch
            // is always taken; the 1=1 lets every fragment begin with AND.
            String strWhereClause = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            String strFinalSql = string.Format(SQLStr, strWhereClause);
            return strFinalSql;
        }

        #region 自定义计算合计的SQL片段
        /// <summary>
        /// Total row: adds up the per-group sheet_amount_out values under the same name.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sheet_amount_out) AS sheet_amount_out";
        }

        #endregion


        /// <summary>
        /// 获取报表默认的排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "fee_code";
        }

        /// <summary>
        /// 生成参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time">当前时间，当查询截止日期为当天时，用来代替截止日期以避免或漏掉实时交易记录</param>
        /// <returns></returns>
        protected override System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> GetParams(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, Nullable<DateTime> time)
        {

            List<System.Data.SqlClient.SqlParameter> paras = new List<System.Data.SqlClient.SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                Nullable<DateTime> beginDateTemp = conditions["beginDate"].ToObject<Nullable<DateTime>>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDateTemp.HasValue)
                    beginDate = beginDateTemp.Value;

                paras.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                Nullable<DateTime> endDateTemp = conditions["endDate"].ToObject<Nullable<DateTime>>();
                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDateTemp.HasValue)
                {
                    // An end day before today becomes 23:59:59 of that day so the <= test covers
                    // the whole day; today or later also takes that path when time is null.
                    if (DateTime.Compare(endDateTemp.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        endDateTime = endDateTemp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new System.Data.SqlClient.SqlParameter("@endDate", endDateTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrWhiteSpace(conditions["branch_no"].ToObject<string>()))
            {
                // Example: " 01 " becomes "01%", matching every branch number that starts with 01.
                paras.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("fee_code") && !string.IsNullOrWhiteSpace(conditions["fee_code"].ToObject<string>()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@fee_code", conditions["fee_code"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }

    }
}
