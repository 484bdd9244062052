/*
 * Builds the query for a report of supplier payables that are due by today and still not fully
 * settled, with one row per flow record and its supplier's stock value. GetSqlString returns the
 * statement text with @name placeholders, and GetParams returns the values for them. Both methods
 * use the same test on each condition key (present and non-blank after trimming), so every
 * placeholder that is emitted has a matching parameter. GetSumSqlString and GetDefaultSort give
 * the total columns and the sort key, and each result row fills one
 * RptSupplierFundsQueryMaturityAccountDTO.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Amounts owed to suppliers that are due by today and not yet fully settled.
    /// </summary>
    public class RptSupplierFundsQueryMaturityAccountAppService : BaseReportAppService<RptSupplierFundsQueryMaturityAccountDTO>
    {
        /// <summary>
        /// 供应商到期账款报表，查询明细SQL语句
        /// </summary>
        /// <param name="conditions"></param>供应商资金往来 报表，查询明细条件(开始时间，结束时间，仓库号码，职员号码，文本框说明)
        /// <param name="currentOperId"></param>当前操作员编码
        /// <param name="currentBranchNo"></param>当前仓库编码
        /// <param name="currentBranchTradeType"></param>当前仓库类型
        /// <param name="isAreaLogin"></param>是否为门店登录
        /// <param name="currentAreaNo"></param>当前门店编码
        /// <returns></returns>

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} slot receives the WHERE clause. should_amt is wrapped in isnull only in its
            // displayed column, so in no_pay_amt a null should_amt produces null.
            string sqlStr = @" 
              SELECT t_bd_supcust_info.supcust_no, --供应商编码  
                                t_bd_supcust_info.sup_name,   --供应商名称
                                t_fm_recpay_flow.voucher_no, ---单号  
                                should_amt = isnull(t_fm_recpay_flow.should_amt,0),  ---应付金额 
                                already_amt = t_fm_recpay_flow.already_amt,--已付金额
                                already_amt2 = isnull(t_fm_recpay_flow.already_amt2,0) ,--优惠金额   
                                t_fm_recpay_flow.acc_date ,---结算日期
                                stock_amt=(select isnull(sum(stock_qty*avg_cost),0) from t_im_branch_stock where item_no in (select item_no from t_bd_item_info where 
                                main_supcust=t_bd_supcust_info.supcust_no)),---库存金额
                                (t_fm_recpay_flow.should_amt-t_fm_recpay_flow.already_amt-isnull(t_fm_recpay_flow.already_amt2,0)) as no_pay_amt,
                                t_fm_recpay_flow.pay_date,   ---付款日期
                                t_fm_recpay_flow.memo
                           FROM t_fm_recpay_flow
                           left join t_bd_supcust_info on t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no 
                         {0}";
            // Each clause starts with " AND " and is chained after "WHERE 1=1", so they can be
            // added in any order. The supplier flag test uses upper(), so 's' also passes. A row
            // whose supplier is missing has a null flag and is dropped, which makes the left join
            // behave like an inner join.
            StringBuilder sqlWhereBuilder = new StringBuilder();
            /** 供应商全部并且单据状态为有效**/
            sqlWhereBuilder.Append(@" AND upper(t_bd_supcust_info.supcust_flag)='S'");

            // 'PB' is left out here, unlike in the history account report.
            sqlWhereBuilder.Append(@" AND t_fm_recpay_flow.trans_no in ('PI','RO','FG','DX','LY','KB')");
            // Keeps only open balances. Rows with a null should_amt or already_amt fail the <>
            // check and are dropped.
            sqlWhereBuilder.Append(@" AND t_fm_recpay_flow.should_amt <>(t_fm_recpay_flow.already_amt + isnull(t_fm_recpay_flow.already_amt2,0))");
            // The 121-style first 10 characters give yyyy-mm-dd. This compares by day, so anything
            // settling today or earlier counts as due.
            sqlWhereBuilder.Append(@" AND ( convert(char(10),t_fm_recpay_flow.acc_date,121) < convert(char(10),getdate(),121) or convert(char(10),t_fm_recpay_flow.acc_date,121) = convert(char(10),getdate(),121))");

   
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Any non-blank resFrom switches the date range to acc_date; otherwise the range
                // uses oper_date. Its value is not otherwise examined.
                if (conditions.ContainsKey("resFrom") && !string.IsNullOrEmpty(conditions["resFrom"].ToObject<string>().Trim()))
                {
                    sqlWhereBuilder.Append(" AND t_fm_recpay_flow.acc_date >= @beginDate ");
                }
                else
                {
                    sqlWhereBuilder.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
                }
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // This uses the same resFrom test as the begin date, so when both bounds are given
                // they apply to the same column.
                if (conditions.ContainsKey("resFrom") && !string.IsNullOrEmpty(conditions["resFrom"].ToObject<string>().Trim()))
                {
                    // Example: begin 2020-03-01, end 2020-03-05, resFrom "1", with today later
                    // than the end date. This keeps rows whose acc_date falls between 2020-03-01
                    // 00:00 and 2020-03-05 23:59:59, and it still applies the due-by-today filter
                    // above.
                    sqlWhereBuilder.Append(" AND t_fm_recpay_flow.acc_date <= @endDate ");
                }
                else
                {
                    sqlWhereBuilder.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
                }
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Unlike the archived report, there is no fallback to the voucher number here. A
                // null branch_no becomes '', which a pattern such as "01%" never matches, so those
                // rows drop out.
                sqlWhereBuilder.Append(" AND isnull(t_fm_recpay_flow.branch_no,'') like @branch_no");
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" AND t_fm_recpay_flow.supcust_no = @sup_no");
            }
            // Filters on the supplier's class column, not on the flow table.
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" AND t_bd_supcust_info.supcust_clsno = @sup_area");
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" AND t_fm_recpay_flow.memo like @memo");
            }

            // Same branch visibility rules as the history account report, applied to the first 4
            // characters of branch_no.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips both this block and the supplier visibility block below, so it
            // sees every branch and supplier.
            if (currentOperId != "1001")
            {
                // The case is chosen by login branch and isAreaLogin. Any branch other than "0000"
                // is branch level. "0000" with area login is area level, and "0000" otherwise is
                // head office. In each case an empty grantBranch adds "1=2", which returns no
                // rows. The head office case does not use the grant value itself. It only excludes
                // branches that have a header other than "0000" and a trade_type other than '5'.
                if (currentBranchNo != "0000")
                {
                    //分店级
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //如果登录的ID是仓库（购销上舍），那么获取当前ID和授权ID的合集，进行访问控制SQL拼接
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees rows whose 4-character branch code is any
                            // branch headed by grantBranch, or grantBranch itself when its
                            // trade_type is '1'.
                            sqlWhereBuilder.AppendFormat(@" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            // grantBranch is placed in the SQL text unquoted.
                            sqlWhereBuilder.AppendFormat(@" AND left(t_fm_recpay_flow.branch_no,4)={0}", grantBranch);
                        }

                    }
                    else
                        sqlWhereBuilder.Append(@" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    //门店级
                    if (!string.IsNullOrEmpty(grantBranch))
                        sqlWhereBuilder.AppendFormat(@" AND left(t_fm_recpay_flow.branch_no,4) IN({0})", grantBranch);
                    else
                        sqlWhereBuilder.Append(@" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    //总部级
                    if (!string.IsNullOrEmpty(grantBranch))
                        sqlWhereBuilder.Append(@" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    else
                        sqlWhereBuilder.Append(@" AND 1=2");
                }
            }

            // The flag is read but has no effect.
            if (conditions.ContainsKey("IsSupVisible"))
            {
                var isSupVisible = conditions["IsSupVisible"].ToObject<bool>();
            }
            // Supplier visibility comes from the login branch's group; all other users see only
            // head office suppliers.
            if (currentOperId != "1001")
            {
                BranchService branchService = new BranchService();
                // The fields of the returned branch are read directly, so the login branch has to
                // exist in the branch table.
                var branch = branchService.GetBranchInfo(currentBranchNo);
                if (branch.trade_type == "1" || branch.branch_header != "0000")
                {
                    // Example: a branch with trade_type '3' and header "0100" uses "0100". A
                    // trade_type '1' branch uses its own number. Unlike grantBranch, this value is
                    // quoted in the SQL.
                    var BranchNo = branch.trade_type == "1" ? branch.branch_no : branch.branch_header;
                    sqlWhereBuilder.AppendFormat(@" AND t_bd_supcust_info.branch_grant in (select branch_no from t_bd_branch_info where (branch_no = '{0}' and trade_type = '1') or branch_header = '{0}') ", BranchNo);
                }
                else
                {
                    // This is reached when the login branch is not trade_type '1' and its header
                    // is "0000".
                    sqlWhereBuilder.AppendFormat(@" AND t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                }
            }

            // The fixed clauses above mean the builder is never empty, so the WHERE part is always
            // emitted.
            string whereSql = sqlWhereBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhereBuilder.ToString()) : "";
            // sqlStr is a format template, so any other brace added to its text would make
            // string.Format throw.
            string sql = string.Format(sqlStr, whereSql);
            return sql;
        }

        /// <summary>
        /// 返回合计字段的Sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // These names refer to the aliases in the SELECT, so renaming an alias requires the
            // same change here. stock_amt is not totalled.
            return "SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,SUM(already_amt2) AS already_amt2,\r\n" +
                           "                     SUM(no_pay_amt) AS no_pay_amt";
        }

        protected override string GetDefaultSort()
        {
            // Sorts by supplier code.
            return "supcust_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();

            // Falls back to 1900-01-01 or 9999-01-01 when a date does not parse.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = (conditions["beginDate"].ToObject<DateTime?>());
                DateTime dBeginDate = new DateTime(1900, 1, 1, 00, 00, 00);
                if (beginDate != null)
                {
                    dBeginDate = beginDate.Value;
                }
                paraList.Add(new SqlParameter("@beginDate", dBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = (conditions["endDate"].ToObject<DateTime?>());
                DateTime dEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                // Example: an end date of 2020-03-05, when today is later, becomes 2020-03-05
                // 23:59:59. An end date of today with a time supplied uses that exact moment.
                if (endDate != null)
                {
                    // If the range reaches today or later and a time is supplied, that time ends
                    // the range. Otherwise the end date is taken to 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        dEndDate = time.Value;
                    else
                        dEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paraList.Add(new SqlParameter("@endDate", dEndDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match, for example "01" becomes "01%".
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            // An exact match on the trimmed supplier code.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sup_area", conditions["sup_area"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            // With no usable conditions the list is empty, and the SQL then contains no
            // placeholders.
            return paraList;
        }
    }
    /// <summary>
    /// acc_date and oper_date are selected but have no property here, so they are not carried into
    /// this DTO.
    /// </summary>
    public class RptSupplierFundsQueryMaturityAccountDTO : BaseReportDTO
    {
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string voucher_no { get; set; }

        public decimal? should_amt { get; set; }
        /// <summary>
        /// The "&lt;&gt;" filter drops rows where should_amt or already_amt is null, so in returned
        /// rows already_amt and no_pay_amt have values. should_amt is never null because of its
        /// isnull.
        /// </summary>
        public decimal? already_amt { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? already_amt2 { get; set; }
        /// <summary>
        /// 未付余额
        /// </summary>
        public decimal? no_pay_amt { get; set; }
        /// <summary>
        /// Serialized with the project's date converter, like the date fields of the other report
        /// rows.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
        public string memo { get; set; }
    }
}
