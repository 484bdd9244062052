/*
 * Builds the SQL and parameters for a per-sheet supplier prepayment detail report. GetSqlString
 * returns two SELECTs joined by UNION: one over t_fm_recpay_gx_master, and one over
 * t_fm_recpay_master joined to t_pm_sheet_master through the detail voucher_no. GetParams supplies
 * the named values those SELECTs reference. Both halves get the same user filters and the same
 * operator and branch scoping, each written against its own columns. GetSqlString and GetParams
 * test every condition key in the same way, so a placeholder appears exactly when its parameter is
 * added.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 厂家预付款明细--应用服务
    /// </summary>
    public class RptSupplierFundsQueryPrepaidAccountsDetailAppService : BaseReportAppService<RptSupplierFundsQueryPrepaidAccountsDetailDTO>
    {
        /// <summary>
        /// 根据查询条件获取SQL串
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId">当前操作人</param>
        /// <param name="currentBranchNo">当前操作机构</param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin">是否总部登录</param>
        /// <param name="currentAreaNo">当前操作员总部编码</param>
        /// <returns>查询SQL串</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // First half: one row per approved sheet in t_fm_recpay_gx_master, which carries its
            // own branch_no. Detail amounts are summed per sheet by the GROUP BY later appended to
            // sqlWhere. A branch_no with no row in t_bd_branch_info still gets the fallback name
            // from isnull. {0} receives the whole WHERE and GROUP BY text.
            string sqlTemplate = @" 
              SELECT t_fm_recpay_gx_master.sup_no, ---编码
                                t_bd_supcust_info.sup_name,		 --名称
                                t_fm_recpay_gx_master.work_date,---  审核日期
                                confirm_man = dbo.fn_get_oper_name( t_fm_recpay_gx_master.confirm_man),--审核人
                                t_fm_recpay_gx_master.sheet_no,--单号
                                t_fm_recpay_gx_master.branch_no,  ---分店
                                isnull((select branch_name from t_bd_branch_info 
                                where t_bd_branch_info.branch_no = t_fm_recpay_gx_master.branch_no),'所有机构') as branch_name,---仓库名称 
                                sum(t_fm_recpay_detail.sheet_amt_native) as   sheet_amt_native,--实付金额
                                sum(t_fm_recpay_detail.other_amt) as   other_amt--优惠金额
                           FROM t_bd_supcust_info,
                                t_fm_recpay_gx_master,   
                                t_fm_recpay_detail  
                          {0}";

            // Second half: its branch comes from t_pm_sheet_master, reached through
            // t_fm_recpay_detail.voucher_no, so a detail line with no matching sheet drops out.
            // Columns are aliased in the same order as the first half (supcust_no as sup_no)
            // because UNION pairs columns by position. A null other_amt counts as 0.
            string sqlTemplate2 = @" 
               SELECT t_fm_recpay_master.supcust_no as sup_no, ---编码
                                t_bd_supcust_info.sup_name,		 --名称
                                t_fm_recpay_master.work_date,---  审核日期
                                confirm_man = dbo.fn_get_oper_name( t_fm_recpay_master.confirm_man),--审核人
                                t_fm_recpay_master.sheet_no,--单号
                                t_pm_sheet_master.branch_no,  ---分店
                                isnull((select branch_name from t_bd_branch_info 
                                where t_bd_branch_info.branch_no = t_pm_sheet_master.branch_no),'所有机构') as branch_name,---仓库名称 
                                sum(t_fm_recpay_detail.sheet_amt_native) as   sheet_amt_native,--实付金额
                                sum(isnull(t_fm_recpay_detail.other_amt,0)) as   other_amt--优惠金额
                           FROM t_bd_supcust_info,
                                t_fm_recpay_master,   
                                t_fm_recpay_detail,
								  t_pm_sheet_master  
                          {0}";

            // Fixed joins and filters for the first half: supplier match, trans_no other than
            // 'DP', supcust_flag 'S' and approve_flag 1. Every clause starts with AND, which
            // relies on the WHERE 1=1 prefix added at the end.
            StringBuilder sqlWhere = new StringBuilder();
            sqlWhere.Append(@" AND t_fm_recpay_gx_master.sup_no = t_bd_supcust_info.supcust_no");
            sqlWhere.Append(@" AND t_fm_recpay_gx_master.trans_no<>'DP'");
            sqlWhere.Append(@" AND t_fm_recpay_gx_master.sheet_no = t_fm_recpay_detail.sheet_no");
            sqlWhere.Append(@" AND t_bd_supcust_info.supcust_flag = 'S'");
            sqlWhere.Append(@" AND t_fm_recpay_gx_master.approve_flag=1");
			
			// The same fixed filters for the second half, plus the voucher_no join to
			// t_pm_sheet_master. Each optional filter below is appended to both builders so the
			// halves select under the same rules.
			StringBuilder sqlWhere2 = new StringBuilder();
            sqlWhere2.Append(@" AND t_fm_recpay_master.supcust_no = t_bd_supcust_info.supcust_no 
						   AND t_fm_recpay_master.trans_no<>'DP' 
						   AND t_fm_recpay_master.sheet_no = t_fm_recpay_detail.sheet_no 
						   AND t_pm_sheet_master.sheet_no = t_fm_recpay_detail.voucher_no 
						   AND t_bd_supcust_info.supcust_flag = 'S' 
                           AND t_fm_recpay_master.approve_flag=1 ");

            // A key that is present but blank adds no filter. GetParams repeats this exact test
            // before adding @beginDate; if the two tests drift apart, a placeholder is left
            // unbound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_fm_recpay_gx_master.work_date >= @beginDate ");
                sqlWhere2.Append(" AND t_fm_recpay_master.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_fm_recpay_gx_master.work_date <= @endDate ");
                sqlWhere2.Append(" AND t_fm_recpay_master.work_date <= @endDate ");
            }

            // The filter is a LIKE because GetParams appends % to the value, making it a prefix
            // match: "01" matches branch "01" and branch "0101".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_fm_recpay_gx_master.branch_no like @branch_no");
                sqlWhere2.Append(" AND t_pm_sheet_master.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_fm_recpay_gx_master.sup_no = @sup_no");
                sqlWhere2.Append(" AND t_fm_recpay_master.supcust_no = @sup_no");
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND t_bd_supcust_info.supcust_clsno = @sup_area");
                sqlWhere2.Append(" AND t_bd_supcust_info.supcust_clsno = @sup_area");
            }
            // Branch scoping is skipped for operator "1001". Otherwise one of three cases applies,
            // chosen by currentBranchNo and isAreaLogin, and each compares the first four
            // characters of branch_flag. In every case an empty grant list appends AND 1=2, which
            // makes the WHERE false, so that half returns no rows rather than unscoped data.
            string branchListString = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchListString))
                    {
                        // For a header branch, rows match any branch whose branch_header equals
                        // the grant value, or the branch equal to it with trade_type '1'.
                        // Otherwise the branch must equal the grant value. branchListString is
                        // formatted into the SQL text as is.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sqlWhere.AppendFormat(@" AND left(t_fm_recpay_gx_master.branch_flag,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchListString);
                            sqlWhere2.AppendFormat(@" AND left(t_pm_sheet_master.branch_flag,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchListString);
                        }
                        else
                        {
                            sqlWhere.AppendFormat(@" AND left(t_fm_recpay_gx_master.branch_flag,4)={0}", branchListString);
                            sqlWhere2.AppendFormat(@" AND left(t_pm_sheet_master.branch_flag,4)={0}", branchListString);
                        }

                    }
                    else
                    {
                        sqlWhere.Append(@" AND 1=2");
                        sqlWhere2.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Branch "0000" with isAreaLogin true: rows are limited to branches named in
                    // branchListString, which is placed inside IN(...).
                    if (!string.IsNullOrEmpty(branchListString))
                    {
                        sqlWhere.AppendFormat(@" AND left(t_fm_recpay_gx_master.branch_flag,4) IN({0})", branchListString);
                    }
                    else
                    {
                        sqlWhere.Append(@" AND 1=2");
                    }

                    if (!string.IsNullOrEmpty(branchListString))
                    {
                        sqlWhere2.AppendFormat(@" AND left(t_pm_sheet_master.branch_flag,4) IN({0})", branchListString);
                    }
                    else
                    {
                        sqlWhere2.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Branch "0000" without area login: branchListString only chooses between this
                    // filter and 1=2; its content is not used. Rows are excluded when their branch
                    // has a branch_header other than "0000" and a trade_type other than '5'.
                    if (!string.IsNullOrEmpty(branchListString))
                    {
                        sqlWhere.Append(@" AND left(t_fm_recpay_gx_master.branch_flag,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                        sqlWhere2.Append(@" AND left(t_pm_sheet_master.branch_flag,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        sqlWhere.Append(@" AND 1=2");
                        sqlWhere2.Append(@" AND 1=2");
                    }
                }
            }
            if (conditions.ContainsKey("IsSupVisible"))
            {
                conditions["IsSupVisible"].ToObject<bool>();
            }
            if (currentOperId != "1001")
            {
                // Supplier scoping, also skipped for operator "1001". The operator's branch record
                // is loaded. For trade_type "1" its own branch_no is the root; otherwise its
                // branch_header is. Suppliers must be granted to that root (with trade_type '1')
                // or to a branch under it. A branch that is not trade_type "1" and whose header is
                // "0000" sees only suppliers granted to "0000".
                var branchService = new BranchService();
                t_bd_branch_info model = branchService.GetBranchInfo(currentBranchNo);
                if (model.trade_type == "1" || model.branch_header != "0000")
                {
                    string branchNo = model.trade_type == "1" ? model.branch_no : model.branch_header;
                    // Doubling single quotes keeps the branch number inside the quoted literal it
                    // is formatted into. A null value becomes an empty literal.
                    string safeBranchNo = (branchNo ?? string.Empty).Replace("'", "''");
                    sqlWhere.AppendFormat(" AND t_bd_supcust_info.branch_grant in (select branch_no from t_bd_branch_info where (branch_no = '{0}' and trade_type = '1') or branch_header = '{0}') ", safeBranchNo);
                    sqlWhere2.AppendFormat(" AND t_bd_supcust_info.branch_grant in (select branch_no from t_bd_branch_info where (branch_no = '{0}' and trade_type = '1') or branch_header = '{0}') ", safeBranchNo);
                }
                else
                {

                    sqlWhere.AppendFormat(" AND t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                    sqlWhere2.AppendFormat(" AND t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                }
            }
            // GROUP BY is appended after all filters because it must follow the WHERE text. It
            // yields one row per sheet. approve_flag is always 1 here because of the fixed filter.
            sqlWhere.Append(@" group by	t_fm_recpay_gx_master.sup_no,   
                         t_fm_recpay_gx_master.work_date,   
                         t_fm_recpay_gx_master.confirm_man,   
                         t_fm_recpay_gx_master.approve_flag,   
                         t_fm_recpay_gx_master.sheet_no,
			                t_fm_recpay_gx_master.branch_no,
			                t_bd_supcust_info.sup_name
                    ");
			
			sqlWhere2.Append(@" group by	t_fm_recpay_master.supcust_no,   
                         t_fm_recpay_master.work_date,   
                         t_fm_recpay_master.confirm_man,   
                         t_fm_recpay_master.approve_flag,   
                         t_fm_recpay_master.sheet_no,
			                t_pm_sheet_master.branch_no,
			                t_bd_supcust_info.sup_name
                    ");
            // Both builders always contain the fixed joins, so WHERE 1=1 is always emitted. UNION
            // removes rows that are identical in every column.
            var sqlwhereStr = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
			var sqlwhere2Str = sqlWhere2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere2.ToString()) : "";
            string sqlString = string.Format(sqlTemplate, sqlwhereStr)+" union "+ string.Format(sqlTemplate2, sqlwhere2Str);

            return sqlString;
        }

        /// <summary>
        /// 根据查询条件获取求和字段
        /// </summary>
        /// <returns>求和字段</returns>
        protected override string GetSumSqlString()
        {
            // An aggregate list over the UNION's output aliases; it depends on those alias names
            // staying as written in both templates.
            return "SUM(sheet_amt_native) AS sheet_amt_native,SUM(other_amt) AS other_amt";
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns>默认排序字段</returns>
        protected override string GetDefaultSort()
        {
            return "sup_no";
        }

        /// <summary>
        /// Builds the values for the placeholders emitted by GetSqlString, adding each one only
        /// under the same key test. Each parameter is shared by both UNION halves.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // When the value converts to no date, the fixed early default stays, so the lower
                // bound accepts all older rows.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();

                DateTime beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);

                //开始日期
                if (beginDate.HasValue)
                {
                    beginDateTime = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", beginDateTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // An end date before today becomes that day at 23:59:59, so a date D gives D
                // 23:59:59 and the whole day is included. An end date of today or later uses time
                // when it is supplied; without time it also ends at 23:59:59. No date at all keeps
                // the far-future default.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();

                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);

                //结束日期                
                if (endDate.HasValue)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        endDateTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", endDateTime));
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE in GetSqlString into a prefix match.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sup_area", conditions["sup_area"].ToObject<string>().Trim()));
            }

            return sqlParams;
        }
    }
}
