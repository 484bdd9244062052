/*
 * Builds a supplier accounts-payable detail query over flow rows whose trans_no is in a fixed set,
 * for suppliers flagged 'S', that still carry an unsettled balance. GetSqlString assembles the
 * WHERE clause from user filters, from branch scoping on the flow's branch_no, and from a second
 * restriction on the supplier's branch_grant derived from the current branch's record. GetParams
 * binds the @-named values, testing each key the same way GetSqlString does so placeholders and
 * parameters stay paired.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.Fim
{
   /// <summary>
   /// Rows map onto RptSupplierFundsQueryAccountsPayableDetailDTO by column alias.
   /// </summary>
   public class RptSupplierFundsQueryAccountsPayableDetailAppService : BaseReportAppService<RptSupplierFundsQueryAccountsPayableDetailDTO>
    {
       /// <summary>
       /// The grant and the branch number from the current branch's record are written into the SQL
       /// text; only the user filters go through parameters.
       /// </summary>
       protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        { 
           // no_pay_amt subtracts both paid amounts, with a NULL already_amt2 counted as 0, e.g.
           // 1000 - 600 - 50 = 350. stock_amt sums stock_qty*avg_cost across t_im_branch_stock for
           // every item whose main_supcust is the row's supplier, with no branch condition, so the
           // same figure repeats on each flow row of that supplier. sheet_name is looked up from
           // the first two characters of voucher_no.
           var sqlstr = @" 
              SELECT t_bd_supcust_info.supcust_no, ---编码 
                                t_bd_supcust_info.sup_name,  --名称
                                t_fm_recpay_flow.should_amt, --应付 
                                t_fm_recpay_flow.already_amt,--已付
                                (t_fm_recpay_flow.should_amt- t_fm_recpay_flow.already_amt-isnull(t_fm_recpay_flow.already_amt2,0))
                                as no_pay_amt,---未付
                                t_fm_recpay_flow.sheet_amt, --  
                                isnull(t_fm_recpay_flow.should_amt2,0) should_amt2,   
                                isnull(t_fm_recpay_flow.already_amt2,0) already_amt2, ---优惠 
                                t_bd_supcust_info.region_no,---   
                                t_fm_recpay_flow.voucher_no,--单号
                                dbo.fn_get_sheet_name(left(t_fm_recpay_flow.voucher_no,2),'') as sheet_name,  
                                t_fm_recpay_flow.oper_date,--操作日期  
                                t_fm_recpay_flow.acc_date, --结算日期 
                                t_fm_recpay_flow.pay_date,---最后付款日期
                                t_fm_recpay_flow.memo,
                                stock_amt=(select sum(stock_qty*avg_cost) from t_im_branch_stock where item_no in (select item_no from t_bd_item_info where 
                                main_supcust=t_bd_supcust_info.supcust_no))  --库存金额
                                FROM t_fm_recpay_flow,   
                                t_bd_supcust_info  
                          {0}";
            // These first conditions join the two comma-listed tables, so they must stay; without
            // them every flow row would pair with every supplier.
            var wheresql = new StringBuilder();
            wheresql.Append(" AND t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no");
            wheresql.Append(" AND t_bd_supcust_info.supcust_flag = 'S'");
            // Settled rows are dropped, e.g. 1000 against 600+400 is excluded while 1000 against
            // 600+50 is kept. A NULL should_amt or already_amt makes the comparison unknown, so
            // such rows are dropped as well.
            wheresql.Append(" AND t_fm_recpay_flow.should_amt<>(t_fm_recpay_flow.already_amt+isnull(t_fm_recpay_flow.already_amt2,0))");
            wheresql.Append(" AND t_fm_recpay_flow.trans_no in ('PI','RO','FG','DX','LY','KB')");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
            }

             if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // isnull turns a NULL branch_no into '', which never matches the non-empty prefix
                // pattern from GetParams, so rows without a branch drop out whenever this filter
                // is used.
                wheresql.Append(" AND isnull(t_fm_recpay_flow.branch_no,'') like @branch_no");
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND t_fm_recpay_flow.supcust_no = @sup_no");
            }

            // sup_area is matched exactly against the supplier's supcust_clsno, with no wildcard.
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND t_bd_supcust_info.supcust_clsno = @sup_area");
            }

            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND t_fm_recpay_flow.memo LIKE @memo");
            }

            #region 数据权限

            //获取当前人的权限
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch condition. For anyone else, the flow row's first four
            // branch_no characters are scoped, and an empty grant appends 1=2, which returns no
            // rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For a header branch, rows are kept whose prefix is any branch with
                        // branch_header equal to the grant, or the grant itself when its
                        // trade_type is '1'. The grant text is inserted unquoted.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            wheresql.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            wheresql.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        wheresql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {//总部账套的地区账号

                    // The grant is placed inside IN(...), so it is expected to be a
                    // comma-separated list.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        wheresql.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN({0})", grantBranch);
                    }
                    else
                    {
                        wheresql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//总部账套
                {
                    // Reached only for a "0000" login with isAreaLogin false. Rows are dropped
                    // when their prefix is a branch whose header is not '0000' and whose
                    // trade_type is not '5'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        wheresql.Append(" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        wheresql.Append(" AND 1=2");
                    }
                }
            }

            #endregion 数据权限
            var IsSupVisible = conditions.ContainsKey("IsSupVisible") ? conditions["IsSupVisible"].ToObject<bool>() : false;

            #region 权限控制

            // This filters suppliers by branch_grant, separately from the flow-row scoping above
            // and on top of it. The current branch's record is read through a BranchService
            // created on each call.
            if (currentOperId != "1001")
            {
                Domain.Bas.Implement.BranchService _branchService = new Domain.Bas.Implement.BranchService();
                var branchEntity = _branchService.GetBranchInfo(currentBranchNo);
                // A trade_type '1' branch uses its own number; any other branch under a non-'0000'
                // header uses that header. For example, trade_type '2' with header '0100' gives
                // '0100', and the supplier's branch_grant must then be '0100' if that branch has
                // trade_type '1', or any branch whose header is '0100'.
                if (branchEntity.trade_type == "1" || branchEntity.branch_header != "0000")
                {
                    var branch_no = branchEntity.trade_type == "1" ? branchEntity.branch_no : branchEntity.branch_header;
                    wheresql.AppendFormat(" AND t_bd_supcust_info.branch_grant in (select branch_no from t_bd_branch_info where (branch_no = '{0}' and trade_type = '1') or branch_header = '{0}') ",branch_no);
                }
                else
                {
                    // A branch that is neither trade_type '1' nor under another header only sees
                    // suppliers whose branch_grant is '0000'.
                    wheresql.AppendFormat(" AND t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                }
            }

            #endregion

            // wheresql always holds the join conditions, so the WHERE branch is always taken, with
            // 1=1 letting each condition begin with AND.
            var where = wheresql.Length > 0 ? string.Format(" WHERE 1=1 {0}", wheresql.ToString()) : "";

            var sql = string.Format(sqlstr, where);
            return sql;
        }

        /// <summary>
        /// should_amt2, sheet_amt and stock_amt are selected but not totalled here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,SUM(already_amt2) AS already_amt2,
                     SUM(no_pay_amt) AS no_pay_amt";
        }

        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }

        /// <summary>
        /// time caps an end date that reaches today; the branch and memo values become prefix
        /// patterns.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramsList = new List<System.Data.SqlClient.SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var startDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDateValue = new DateTime(1900, 1, 1);
                if (startDate.HasValue)
                {
                    beginDateValue = startDate.Value;
                }
                paramsList.Add(new SqlParameter("@beginDate", beginDateValue));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // With an end date of today or later and a time supplied, that moment is the
                // bound. Otherwise the end date's midnight becomes 23:59:59 so the whole day
                // counts, and a date that converts to no value leaves the year-9999 fallback.
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var endDateValue = new DateTime(9999, 1, 1);
                if (endDate.HasValue)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateValue = time.Value;
                    }
                    else
                    {
                        endDateValue = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramsList.Add(new SqlParameter("@endDate", endDateValue));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // For example, "01" becomes "01%", a prefix match on branch_no.
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sup_area", conditions["sup_area"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                // For example, "abc" becomes "abc%", so only memos beginning with it match.
                paramsList.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim()+"%"));
            }

            return paramsList;
        }
    }
}
