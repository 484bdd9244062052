/*
 * Builds the SQL text and the matching parameter list for a stored-value card top-up report over
 * payment-flow rows. GetSqlString fills the {0} slot of a fixed SELECT with a WHERE clause. That
 * clause is made from the optional filters, a fixed memo restriction and branch-permission rules
 * based on the current operator's grants. GetParams creates a SqlParameter for each filter from
 * the same condition keys and emptiness checks. Both methods must test the same keys the same way,
 * or the SQL will name a parameter that was never added. GetSumSqlString and GetDefaultSort give
 * the base class its total expression and sort column, and RptPayFlowVipDTO's property names match
 * the SELECT column aliases.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 会员储值卡流水账应用模型
    /// </summary>
	public class RptPayFlowVipAppService : BaseReportAppService<RptPayFlowVipDTO>
    {
        #region methods

        #region override methods

        /// <summary>
        /// Returns finished SQL text with no values inlined except the grant result. Every filter
        /// fragment appended here names a parameter that GetParams adds only under the identical
        /// condition check. currentOperId, currentBranchNo, isAreaLogin and currentAreaNo only
        /// decide which permission fragment is added.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Builds the stored-value card top-up report query: same structure as the payment
            // report, but limited to top-up memo rows with no join to the sale header.
            var sqlStr = @"SELECT t_rm_payflow.com_no,
	                     t_rm_payflow.flow_id,   
                         t_rm_payflow.flow_no,   
                         t_rm_payflow.branch_no,   
                         t_bd_branch_info.branch_name,
                         t_rm_payflow.pay_way,  
						 t_bd_payment_info.pay_name as pay_name,
						 t_rm_payflow.coin_no,   
                         t_rm_payflow.coin_rate,   
						 ( case t_rm_payflow.sell_way  when 'B' then (case t_rm_payflow.pay_way  when 'GIF' then 0 else -t_rm_payflow.pay_amount  end ) 
                                                       when 'C' then 0  
                                                       when 'D' then  -t_rm_payflow.pay_amount else  t_rm_payflow.pay_amount end ) * t_rm_payflow.coin_rate  as  pay_amount, 
                         ( case t_rm_payflow.sell_way  when 'C' then '赠送' when 'B' then '退货' when 'D' then '找零' else  '销售' end ) as sell_way, 
					     isnull(t_rm_vip_savelist.consum_amt,t_rm_payflow.sale_amount) as sale_amount,
                         t_rm_payflow.pay_card,   
                         isnull(t_rm_payflow.card_no, t_rm_payflow.card_id) as card_no,   
                         t_rm_payflow.card_id,   
                         dbo.fn_getName_Tel_Show('0',t_rm_vip_info.vip_name) as vip_name,
                         t_rm_payflow.oper_date,   
                         t_rm_payflow.oper_id,  
                         t_sys_operator.oper_name as oper_name,  
                         ( case len(t_rm_payflow.flow_no) when 19 then '前台充值' else '后台充值' end ) as memoCard,
                         t_rm_payflow.memo,
                         t_bd_branch_info.branch_clsno,
                         t_bd_branch_area.branch_clsname as branch_clsname,
                         t_rm_payflow.voucher_no
                    FROM t_rm_payflow 
                    left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_payflow.branch_no
                    LEFT JOIN t_sys_operator ON t_rm_payflow.oper_id = t_sys_operator.oper_id
                    LEFT JOIN t_rm_vip_info ON t_rm_vip_info.card_id = t_rm_payflow.card_id
                    LEFT JOIN t_bd_payment_info ON t_bd_payment_info.pay_way = t_rm_payflow.pay_way AND (t_bd_payment_info.pay_flag='0' OR t_bd_payment_info.pay_flag='6')
                    LEFT JOIN t_rm_vip_savelist ON t_rm_vip_savelist.flow_no = t_rm_payflow.flow_no AND  (oper_des='储值卡充值'  or oper_des='储值卡反充值' ) 
                    LEFT JOIN t_bd_branch_area ON t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno
                    {0}";

            // As in the payment report, each fragment relies on the "WHERE 1=1" prefix added
            // later.
            StringBuilder whereStrSb = new StringBuilder();

            //时间范围
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Only t_rm_payflow.oper_date is bounded, because this query has no sale-header
                // join to bound as well.
                whereStrSb.Append(" AND t_rm_payflow.oper_date >= @beginDate ");
            }
            // The @endDate bound here may already have been widened to 23:59:59 or replaced by the
            // time argument in GetParams.
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.oper_date <= @endDate ");
            }
            //添加默认参量
            whereStrSb.Append(" AND  t_rm_payflow.memo in  ('储值卡充值','储值卡项目充值') ");

            #region 不同的查询条件
            // The branch filter reads the condition key "branch_no2" but binds it to @branch_no;
            // GetParams follows the same mapping.
            if (conditions.ContainsKey("branch_no2") && !String.IsNullOrEmpty(conditions["branch_no2"].ToObject<string>().Trim()))
            {
                // @branch_no carries a trailing "%", so "00" matches every branch number that
                // starts with 00.
                whereStrSb.Append(" AND t_rm_payflow.branch_no LIKE @branch_no");
            }
            // A prefix match: "10" selects operators 1001 and 1002 alike.
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.oper_id LIKE @oper_id");
            }
            // Filters on the payment row's sale_man column, which the SELECT does not return.
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.sale_man LIKE @sale_man");
            }
            // One @vip_no parameter serves both columns, and a row matches when either card_no or
            // card_id starts with the value.
            if (conditions.ContainsKey("vip_no") && !String.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND (t_rm_payflow.card_no LIKE @vip_no OR t_rm_payflow.card_id LIKE @vip_no)");
            }
            // A flow_no prefix match, since GetParams appends "%".
            if (conditions.ContainsKey("flow_no") && !String.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.flow_no LIKE @flow_no");
            }
            // Compares the raw code stored in the table, such as 'B', not the translated label
            // that the SELECT returns under the same sell_way alias.
            if (conditions.ContainsKey("sell_way") && !String.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.sell_way = @sell_way");
            }
            // An exact pay_way match, because GetParams adds no wildcard for this filter.
            if (conditions.ContainsKey("pay_way") && !String.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.pay_way = @pay_way");
            }
            // Rows with no matching t_bd_branch_info have a NULL branch_clsno, so they drop out
            // whenever this filter is used.
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            // Takes characters 5 to 8 of flow_no; a shorter value such as "ABCDEF" gives LEFT
            // "ABCDEF" and then RIGHT "CDEF", so short numbers still produce a comparable string.
            if (conditions.ContainsKey("pos_no") && !String.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND RIGHT(LEFT(t_rm_payflow.flow_no,8),4) LIKE @pos_no");
            }
            // A pay_card prefix match against the raw card or certificate number.
            if (conditions.ContainsKey("pay_card") && !String.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.pay_card LIKE @pay_card");
            }
            #endregion

            #region 处理权限
            // These branch-permission rules are the same as in the payment report; keep the two in
            // step.
            bool SuperGrantFlag = _grantSrv.SuperGrant_flag(currentOperId);
            // The grant string is later pasted into the SQL as a literal or as an IN list, so its
            // format must suit each fragment that uses it.
            string GrantBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" and super-grant operators get no branch restriction at all, only the
            // filters above.
            if (currentOperId != "1001" && !SuperGrantFlag)     //非管理员//FRM_DICCONTROL
            {
                // A login at any branch other than "0000" is limited to the granted branch or its
                // subordinates.
                if (currentBranchNo != "0000")
                {     //0002门店
                    // An empty grant string sends this path to the "1=2" branch, which returns no
                    // rows.
                    if (!string.IsNullOrEmpty(GrantBranchs))
                    {
                        // For a head branch, allowed rows are those whose first four branch
                        // characters name a branch headed by the grant, plus the grant itself when
                        // it has trade_type '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // GrantBranchs is concatenated straight into the SQL text.
                            whereStrSb.Append(" AND left(t_rm_payflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + GrantBranchs + " or (trade_type = '1' and branch_no =" + GrantBranchs + ") )");
                        }
                        else
                        {
                            // The comparison uses the first four characters, so a grant of "0002"
                            // also admits payment rows from branch "000201".
                            whereStrSb.Append(" AND left(t_rm_payflow.branch_no,4)=" + GrantBranchs);
                        }
                    }
                    else
                    {
                        // "1=2" makes the whole WHERE false, so the report is empty rather than
                        // unrestricted.
                        whereStrSb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // An area login at "0000" sees only the granted list.
                    if (!string.IsNullOrEmpty(GrantBranchs))
                    {
                        // Here GrantBranchs is used as the contents of an IN list, so it must be
                        // one or more comma-separated SQL literals.
                        whereStrSb.Append(" AND left(t_rm_payflow.branch_no,4) IN(" + GrantBranchs + ")");
                        // Branches with trade_type '1' are removed even when they appear in the
                        // grant list.
                        whereStrSb.Append(" AND left(t_rm_payflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )"); //去除配送中心及门店成本权限
                    }
                    else
                    {
                        // With no grants, an area login sees nothing.
                        whereStrSb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // On this path GrantBranchs is only tested for emptiness; its contents are not
                    // used in the SQL.
                    if (!string.IsNullOrEmpty(GrantBranchs))
                    {
                        // A non-area login at "0000" sees only branches headed by "0000" that do
                        // not have trade_type '1'.
                        whereStrSb.Append(" AND left(t_rm_payflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )"); //去除配送中心及门店成本权限
                    }
                    else
                    {
                        // No grants gives no rows here as well.
                        whereStrSb.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            // The memo restriction is always appended, so the length test is always true and a
            // WHERE clause is always produced.
            string whereStr = whereStrSb.Length > 0 ? String.Format(" WHERE 1=1 {0}", whereStrSb.ToString()) : "";

            // String.Format treats braces in sqlStr as placeholders, so any literal brace added to
            // that SQL text would have to be doubled.
            string sql = String.Format(sqlStr, whereStr);
            // The returned text still needs the parameters from GetParams before it can run.
            return sql;
        }

        /// <summary>
        /// Sums the signed, rate-adjusted pay_amount alias: a 'B' row of 20 at rate 1 adds -20, and
        /// a 'B' row paid by GIF adds 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(pay_amount) AS pay_amount";
        }

        /// <summary>
        /// Any change here should name a column that the SELECT actually outputs.
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Rows are sorted by flow_no, not by date.
            return "flow_no";
        }

        

        /// <summary>
        /// 添加sql参数
        /// </summary>
        /// <param name="conditions">前台输入的参数</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            // Parameters are bound by name, so their order in the list does not matter.
            List<SqlParameter> paraList = new List<SqlParameter>();

            //时间范围
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A present value that converts to null falls back to the 1900 default below.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used only when beginDate converts to null, which leaves the range open at the
                // start.
                DateTime d_beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    d_beginTime = beginDate.Value;
                }
                // This is added only when GetSqlString appended the matching ">= @beginDate"
                // fragment under the same check.
                paraList.Add(new SqlParameter("@beginDate", d_beginTime));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The same null fallback applies here, with 9999 as the open upper bound.
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // These fallback dates leave the range open when the supplied text does not parse.
                DateTime d_endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                // When the end date is null, the 9999 default is bound unchanged.
                if (endDate != null)
                {
                    // Unlike the payment report, this compares with today's date at midnight, so
                    // any end date within today switches to the supplied time.
                    if (time != null && DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0)
                    {
                        // The time argument replaces the end date entirely, whatever the day part
                        // of time is.
                        d_endTime = time.Value;
                    }
                    else
                    {
                        // A midnight value is widened to 23:59:59 of the same day; a value with a
                        // time part is used as given.
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            // The value is kept exactly whenever any tick of time-of-day is set,
                            // even one second past midnight.
                            d_endTime = endDate.Value;
                        }
                        else
                        {
                            // Adds 86399 seconds, so a bound at 00:00:00 becomes 23:59:59 of the
                            // same day and sub-second times after that are excluded.
                            d_endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                // This pairs with the "<= @endDate" fragment, which GetSqlString adds under the
                // same test.
                paraList.Add(new SqlParameter("@endDate", d_endTime));
            }

            #region 不同的查询条件
            // The key is "branch_no2", but the parameter name must stay "@branch_no" to match the
            // SQL fragment.
            if (conditions.ContainsKey("branch_no2") && !String.IsNullOrEmpty(conditions["branch_no2"].ToObject<string>().Trim()))
            {
                // The "%" suffix makes this a branch-number prefix match.
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no2"].ToObject<string>().Trim() + "%"));
            }
            // Adding "%" makes the SQL LIKE a starts-with match on oper_id.
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            // The same value, with "%" added, is tested against both card_no and card_id.
            if (conditions.ContainsKey("vip_no") && !String.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@vip_no", conditions["vip_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("flow_no") && !String.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !String.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // There is no wildcard here, so the trimmed text must equal a stored code exactly.
                paraList.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pay_way") && !String.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // pay_way is also an exact match, so "CA" will not match "CAS".
                paraList.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // The "%" makes this a prefix match on the four-character POS slice of flow_no.
            if (conditions.ContainsKey("pos_no") && !String.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_card") && !String.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@pay_card", conditions["pay_card"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            // Contains only the parameters whose filters were present, which matches the fragments
            // that GetSqlString appended.
            return paraList;
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Row shape for the top-up report; memoCard holds the front-counter or back-office label.
    /// </summary>
    public class RptPayFlowVipDTO : BaseReportDTO
    {
        /// <summary>
        /// 分店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// NULL when the payment row's branch has no t_bd_branch_info match, because that join is a
        /// left join.
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// The raw payment memo, one of the two top-up memo values kept by the WHERE clause.
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// Set by the SELECT from the flow_no length: one label when the length is 19, the other
        /// label for any other length.
        /// </summary>
        public string memoCard { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? sale_amount { get; set; }
        /// <summary>
        /// 付款金额
        /// </summary>
        public decimal? pay_amount { get; set; }
        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_name { get; set; }
        ///<summary>
        ///汇率
        ///</summary>
        public decimal? coin_rate { get; set; }
        /// <summary>
        /// Holds the raw card_id, and it also keys the join to t_rm_vip_info for vip_name.
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// Falls back to card_id through isnull when the payment row's card_no is NULL.
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// Comes from the t_sys_operator left join, so it is NULL when the operator id has no
        /// match.
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// Comes from the branch row; branch_clsname below is looked up from t_bd_branch_area by
        /// this code.
        /// </summary>
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
    }
}
