/*
 * Builds the supplier payment report over t_fm_recpay_flow and adds each row's branch number and
 * branch name. Rows are limited by transaction code, by a date mode read from a database setting,
 * by the operator's branch grants and by supplier visibility. GetSqlString assembles the WHERE
 * clause from fixed conditions, request conditions and branch data from GetGrantBranch,
 * IsBranchHeader and BranchService. GetParams supplies values for the named placeholders that
 * clause uses, testing the same condition keys so a placeholder appears exactly when its parameter
 * exists. The totals, default sort and row DTO follow the history report, with two extra branch
 * columns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Fim
{
    public class RptSupplierFundsQueryHistoricalAccountAppService : BaseReportAppService<RptSupplierFundsQueryHistoricalAccountDTO>
    {
        /// <summary>
        /// 供应商资金往来（历史）报表，查询明细SQL语句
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
            // Flow rows are LEFT JOINed to supplier and branch, but the supcust_flag test in the
            // WHERE clause then drops rows with no matching supplier. Branches are matched on the
            // first four characters of branch_no, and a branch_no of 'ALL' gets a fixed label
            // instead of the joined branch name.
            string sqlStr = @" 
              SELECT t_bd_supcust_info.supcust_no, --编码  
                             t_bd_supcust_info.sup_name,  --名称 
                             t_fm_recpay_flow.should_amt,   ---应付
                             t_fm_recpay_flow.already_amt, --已付  
                             t_fm_recpay_flow.sheet_amt,   
                             isnull(t_fm_recpay_flow.should_amt2,0) should_amt2, ---  
                             isnull(t_fm_recpay_flow.already_amt2,0) already_amt2,  ---优惠  
                             t_bd_supcust_info.region_no,   
                             t_fm_recpay_flow.voucher_no, ---单号  
                             t_fm_recpay_flow.oper_date,   
                             t_fm_recpay_flow.acc_date, ---结算日期  
                             t_fm_recpay_flow.pay_date,--最后付款日期
                             t_fm_recpay_flow.memo,
                           ( t_fm_recpay_flow.should_amt- t_fm_recpay_flow.already_amt-isnull(t_fm_recpay_flow.already_amt2,0)) as no_pay_amt,
                             stock_amt=(select sum(stock_qty*avg_cost) from t_im_branch_stock 
                                         where item_no in (select item_no from t_bd_item_info where main_supcust=t_bd_supcust_info.supcust_no)),  ---库存金额
                            left(t_fm_recpay_flow.branch_no,4) as branch_no,
                            (case when t_fm_recpay_flow.branch_no = 'ALL' then '所有分店' else t_bd_branch_info.branch_name end) as branch_name
                        FROM t_fm_recpay_flow 
                        left join t_bd_supcust_info on t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no
                        left join t_bd_branch_info on left(t_fm_recpay_flow.branch_no,4) = t_bd_branch_info.branch_no
                      {0}";
            StringBuilder sqlWhereBuilder = new StringBuilder();
         

            /**资金往来**/
            sqlWhereBuilder.Append(@" AND t_fm_recpay_flow.pay_type = -1");


            /** 供应商全部并且单据状态为有效**/
            sqlWhereBuilder.Append(@" AND t_bd_supcust_info.supcust_flag = 'S'");
            // This list of transaction codes applies in both date modes, so every row must carry
            // one of them.
            sqlWhereBuilder.Append(@" AND t_fm_recpay_flow.trans_no in ('PI','RO','FG','PB','DX','LY','KB')");
            // Interpolation turns a null setting into an empty string, so the split date mode is
            // on only when the stored value is exactly "1".
            var isAcc = $"{ConfigManager.GetDBConfig<string>("HistoryAccountByAccdate", null)}" == "1";

            if (isAcc)
            {
                // Across several appends this builds AND ((codes other than PB within an oper_date
                // range) or (PB within an acc_date range)). The closing parentheses appended at
                // the end must stay paired with the ones opened here. With no dates given, the
                // clause reduces to the code tests alone.
                sqlWhereBuilder.Append(@" AND (( t_fm_recpay_flow.trans_no in ('PI','RO','FG','DX','LY','KB') ");

                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sqlWhereBuilder.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sqlWhereBuilder.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
                }

                // PB rows are ranged by acc_date instead of oper_date, and both arms reuse the
                // same @beginDate and @endDate parameters.
                sqlWhereBuilder.Append(@" ) or (t_fm_recpay_flow.trans_no = 'PB'");

                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sqlWhereBuilder.Append(" AND t_fm_recpay_flow.acc_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sqlWhereBuilder.Append(" AND t_fm_recpay_flow.acc_date <= @endDate ");
                }

                sqlWhereBuilder.Append(@"))");
            }
            else
            {
                // In the default mode every transaction code is ranged by oper_date.
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sqlWhereBuilder.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sqlWhereBuilder.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
                }
            }

          
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This is a prefix match on the flow's own branch number through the % that
                // GetParams appends; the voucher number is not consulted here.
                sqlWhereBuilder.Append(" AND (isnull(t_fm_recpay_flow.branch_no,'') like @branch_no )");
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" AND t_fm_recpay_flow.supcust_no = @sup_no");
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                // Exact match on the supplier's supcust_clsno, with no wildcard.
                sqlWhereBuilder.Append(" AND t_bd_supcust_info.supcust_clsno = @sup_area");
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" AND t_fm_recpay_flow.memo LIKE @memo");
            }
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Branch limits apply to every operator other than "1001". In each case below, an
            // empty grant string appends 1=2, so the report returns no rows.
            if (currentOperId != "1001")
            {
                // A branch number other than "0000" is limited by its grant. "0000" with an area
                // login is limited to the grant list through IN. "0000" without an area login
                // excludes branches that have a header other than "0000" and a trade_type other
                // than '5', and there the grant is only checked for being non-empty.
                if (currentBranchNo != "0000")
                {
                    //分店级
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //如果登录的ID是仓库（购销上舍），那么获取当前ID和授权ID的合集，进行访问控制SQL拼接
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees rows whose four-character branch prefix is a
                            // branch under the grant value, or is the grant value itself when that
                            // branch has trade_type '1'.
                            sqlWhereBuilder.AppendFormat(@" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            // Any other branch sees only rows whose four-character branch prefix
                            // equals the grant value.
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

            if (conditions.ContainsKey("IsSupVisible"))
            {
                var isSupVisible = conditions["IsSupVisible"].ToObject<bool>();
            }
            // Supplier visibility applies to operators other than "1001" and uses the branch
            // record loaded for the current branch number.
            if (currentOperId != "1001")
            {
                BranchService branchService = new BranchService();
                var branch = branchService.GetBranchInfo(currentBranchNo);
                // A branch with trade_type "1" or with a header other than "0000" limits suppliers
                // to those granted to a chosen branch or to any branch under it. Any other branch
                // sees only suppliers granted to "0000".
                if (branch.trade_type == "1" || branch.branch_header != "0000")
                {
                    // The chosen branch is the branch itself when its trade_type is "1", and its
                    // header otherwise, so a trade_type "2" branch under header "0100" uses
                    // "0100".
                    var BranchNo = branch.trade_type == "1" ? branch.branch_no : branch.branch_header;
                    sqlWhereBuilder.AppendFormat(@" AND t_bd_supcust_info.branch_grant in (select branch_no from t_bd_branch_info where (branch_no = '{0}' and trade_type = '1') or branch_header = '{0}') ", BranchNo);
                }
                else
                {
                    sqlWhereBuilder.AppendFormat(@" AND t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                }
            }

            // The fixed conditions always fill the builder, so a WHERE clause is always produced,
            // and 1=1 lets every appended condition start with AND.
            string whereSql = sqlWhereBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhereBuilder.ToString()) : "";
            string sql = string.Format(sqlStr, whereSql);
            return sql;
        }

        /// <summary>
        /// 返回合计字段的Sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The summed names are aliases from the detail select, so they must change together
            // with it.
            return "SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,SUM(already_amt2) AS already_amt2,\r\n" +
                           "                     SUM(no_pay_amt) AS no_pay_amt";
        }

        protected override string GetDefaultSort()
        {
            // Rows are ordered by supplier code by default.
            return "supcust_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // @beginDate and @endDate are supplied once each, even when the split date mode refers
            // to each of them twice.
            List<SqlParameter> paraList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = (conditions["beginDate"].ToObject<DateTime?>());
                // When the begin date converts to null, the fixed early default keeps the
                // placeholder bound.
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
                if (endDate != null)
                {
                    // An end date of today or later is capped at the supplied time when one is
                    // given. An earlier end date moves to 23:59:59 of that day so the whole day is
                    // included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        dEndDate = time.Value;
                    else
                        dEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paraList.Add(new SqlParameter("@endDate", dEndDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The appended % makes the trimmed branch number a prefix pattern for the LIKE
                // test.
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                // The supplier class is passed trimmed with no wildcard, matching the equality
                // test in GetSqlString.
                paraList.Add(new SqlParameter("@sup_area", conditions["sup_area"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                // The trailing % makes the memo filter match memos that start with the entered
                // text.
                paraList.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            return paraList;
        }
    }
    /// <summary>
    /// One report row keyed by column alias. branch_no holds the first four characters of the
    /// flow's branch number, and branch_name holds either the joined branch name or the fixed label
    /// used for 'ALL'.
    /// </summary>
    public class RptSupplierFundsQueryHistoricalAccountDTO : BaseReportDTO
    {
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string voucher_no { get; set; }

        public decimal? should_amt { get; set; }
        public decimal? already_amt { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? already_amt2 { get; set; }
        /// <summary>
        /// 未付余额
        /// </summary>
        public decimal? no_pay_amt { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? acc_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
        public string memo { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
}
