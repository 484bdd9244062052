/*
 * Builds a per-branch report that compares one month with the month before it. The figures are new
 * members, coupons issued and redeemed (counts and amounts), member-card redemptions, monthly
 * sales, and sales net of redeemed coupons. GetSqlPreString returns a batch that computes every
 * figure into the session temp table #__RptMonthOnMonthBasisBranch, GetSqlString reads that table,
 * and GetParams supplies the @monthDate and @branch_no values the batch expects. Query joins these
 * into one paged statement run through Repository.Database, while CreateReportSum goes through
 * QuerySum, which runs the same batch with COUNT and SUM columns on its own SqlConnection. The
 * temp table is dropped and rebuilt inside every statement, so each call recomputes all figures.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;


namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员券汇总-分公司-月同比80
    /// </summary>
    public class RptMonthOnMonthBasisBranchAppService : BaseReportAppService<RptMonthOnMonthBasisBranchDTO>
    {
        #region 系统业务service
        private IVipSettingService _sysVipSet;


        public RptMonthOnMonthBasisBranchAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        #endregion

        /// <summary>
        /// sql预处理语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected virtual string GetSqlPreString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The batch has exactly one format placeholder, {0}, which takes the branch filter.
            // Any literal brace added to this SQL must be doubled, or the string.Format call below
            // throws.
            StringBuilder sql = new StringBuilder();
            // Month windows: the batch steps @monthDate back to day 1 of its month by subtracting
            // its day number minus one. For a date on the 17th it subtracts 16 days. It then adds
            // one month and subtracts one day to reach that month's last day, and does the same
            // for the month before. Both ends pass through dbo.fn_get_time with 0 and 1. The
            // char(10) style-120 copies hold only the date part and are compared with
            // t_da_jxc_daysum.oper_date. Daily sales are grouped by the first four characters of
            // branch_no before the join to the branch list. In lst, each basis column is (current
            // − previous) / previous, so 120 against 100 gives 0.2000 after rounding to 4 places.
            // When the previous value is 0 or null, the basis is 0. Sale amount is month sales
            // minus redeemed coupon amount.
            sql.Append(@"
if object_id('tempdb..#__RptMonthOnMonthBasisBranch') is not null drop table #__RptMonthOnMonthBasisBranch;  

declare @dtCurrent datetime, @dtForward datetime;
declare @dtCurrBegin datetime, @dtCurrEnd datetime, @sCurrBegin char(10), @sCurrEnd char(10);
declare @dtForwardBegin datetime, @dtForwardEnd datetime, @sForwardBegin char(10), @sForwardEnd char(10);
select @dtCurrent = @monthDate;
select @dtForward = dateadd(month,-1,@dtCurrent);
select @dtCurrBegin = dbo.fn_get_time( dateadd(day,-datepart(dd, @dtCurrent)+1,@dtCurrent) ,0);
select @dtCurrEnd = dbo.fn_get_time(dateadd(day,-1, dateadd(month,1, dateadd(day,-datepart(dd, @dtCurrent)+1,@dtCurrent))),1);
select @dtForwardBegin = dbo.fn_get_time( dateadd(day,-datepart(dd, @dtForward)+1,@dtForward) ,0);
select @dtForwardEnd = dbo.fn_get_time(dateadd(day,-1, dateadd(month,1, dateadd(day,-datepart(dd, @dtForward)+1,@dtForward))),1);
select @sCurrBegin = convert(char(10),@dtCurrBegin,120), @sCurrEnd = convert(char(10),@dtCurrEnd,120), @sForwardBegin = convert(char(10),@dtForwardBegin,120), @sForwardEnd = convert(char(10),@dtForwardEnd,120);
-- select @dtCurrBegin, @dtCurrEnd, @dtForwardBegin, @dtForwardEnd, @sCurrBegin, @sCurrEnd, @sForwardBegin, @sForwardEnd ;
;with bd as 
(
	select branch_no,branch_name from t_bd_branch_info as a where a.trade_type in ('0','3','2','8','1') {0} 
)
,new_vips as 
(
	--新会员数
	select a.branch_no,isnull(v_forw.cnt,0.00) as new_vips_forward,isnull(v_curr.cnt,0.00) as new_vips_curr 
	from bd as a 
	left join (select branch_no, count(1) cnt from t_rm_vip_info where oper_date between @dtForwardBegin and @dtForwardEnd  group by branch_no) as v_forw on v_forw.branch_no = a.branch_no 
	left join (select branch_no, count(1) cnt from t_rm_vip_info where oper_date between @dtCurrBegin and @dtCurrEnd  group by branch_no) as v_curr on v_curr.branch_no = a.branch_no 
)
,gift_sums as 
(
	--券发放总数
	select a.branch_no, isnull(g_forw.cnt,0.00) as gift_sums_forward,isnull(g_curr.cnt,0.00) as gift_sums_curr 
	from bd as a  
	left join (select send_branch as branch_no, count(1) as cnt from t_rm_gift_certificate as g where g.oper_date between @dtForwardBegin and @dtForwardEnd  group by send_branch) as g_forw on g_forw.branch_no = a.branch_no 
	left join (select send_branch as branch_no, count(1) as cnt from t_rm_gift_certificate as g where g.oper_date between @dtCurrBegin and @dtCurrEnd  group by send_branch) as g_curr on g_curr.branch_no = a.branch_no 
)
,sendgift_amount as 
(
	--券发放总金额 
	select a.branch_no, isnull(g_forw.amount,0.00) as sendgift_amount_forward,isnull(g_curr.amount,0.00) as sendgift_amount_curr   
	from bd as a  
	left join (select send_branch as branch_no, sum(gift_money) as amount from t_rm_gift_certificate as g where g.gift_type = '0' and g.oper_date between @dtForwardBegin and @dtForwardEnd  group by send_branch) as g_forw on g_forw.branch_no = a.branch_no 
	left join (select send_branch as branch_no, sum(gift_money) as amount from t_rm_gift_certificate as g where g.gift_type = '0' and g.oper_date between @dtCurrBegin and @dtCurrEnd  group by send_branch) as g_curr on g_curr.branch_no = a.branch_no 
)
,gift_nums as 
(
	--券使用数量
	select a.branch_no, isnull(g_forw.cnt,0.00) as gift_nums_forward,isnull(g_curr.cnt,0.00) as gift_nums_curr 
	from bd as a  
	left join (select pay_branch as branch_no, count(1) as cnt from t_rm_gift_certificate as g where g.status = '3' and g.pay_date between @dtForwardBegin and @dtForwardEnd  group by pay_branch) as g_forw on g_forw.branch_no = a.branch_no 
	left join (select pay_branch as branch_no, count(1) as cnt from t_rm_gift_certificate as g where g.status = '3' and g.pay_date between @dtCurrBegin and @dtCurrEnd  group by pay_branch) as g_curr on g_curr.branch_no = a.branch_no 
)
,gift_amount as 
(
	--券使用金额
	select a.branch_no, isnull(g_forw.amount,0.00) as gift_amount_forward,isnull(g_curr.amount,0.00) as gift_amount_curr   
	from bd as a  
	left join (select pay_branch as branch_no, sum(gift_money) as amount from t_rm_gift_certificate as g where g.gift_type = '0' and g.status = '3' and g.pay_date between @dtForwardBegin and @dtForwardEnd  group by pay_branch) as g_forw on g_forw.branch_no = a.branch_no 
	left join (select pay_branch as branch_no, sum(gift_money) as amount from t_rm_gift_certificate as g where g.gift_type = '0' and g.status = '3' and g.pay_date between @dtCurrBegin and @dtCurrEnd  group by pay_branch) as g_curr on g_curr.branch_no = a.branch_no 
)
,vipgift_nums as 
(
	--会员券使用数量 
	select a.branch_no, isnull(g_forw.cnt,0.00) as vipgift_nums_forward,isnull(g_curr.cnt,0.00) as vipgift_nums_curr 
	from bd as a  
	left join (select pay_branch as branch_no, count(1) as cnt from t_rm_gift_certificate as g where g.status = '3' and g.card_id > '' and g.pay_date between @dtForwardBegin and @dtForwardEnd  group by pay_branch) as g_forw on g_forw.branch_no = a.branch_no 
	left join (select pay_branch as branch_no, count(1) as cnt from t_rm_gift_certificate as g where g.status = '3' and g.card_id > '' and g.pay_date between @dtCurrBegin and @dtCurrEnd  group by pay_branch) as g_curr on g_curr.branch_no = a.branch_no 
)
,vipgift_amount as 
(
	--会员券使用金额
	select a.branch_no, isnull(g_forw.amount,0.00) as vipgift_amount_forward,isnull(g_curr.amount,0.00) as vipgift_amount_curr   
	from bd as a  
	left join (select pay_branch as branch_no, sum(gift_money) as amount from t_rm_gift_certificate as g where g.gift_type = '0' and g.status = '3' and g.card_id > '' and g.pay_date between @dtForwardBegin and @dtForwardEnd  group by pay_branch) as g_forw on g_forw.branch_no = a.branch_no 
	left join (select pay_branch as branch_no, sum(gift_money) as amount from t_rm_gift_certificate as g where g.gift_type = '0' and g.status = '3' and g.card_id > '' and g.pay_date between @dtCurrBegin and @dtCurrEnd  group by pay_branch) as g_curr on g_curr.branch_no = a.branch_no 
)
,month_amount as 
(
	-- 月销售额  
	select a.branch_no, isnull(ds_curr.amount,0) as month_amount_curr, isnull(ds_forw.amount,0) as month_amount_forward    
	from bd as a  
	left join (select left(branch_no,4) branch_no, isnull(SUM(da.pos_amt - da.pos_ret_amt),0) as amount from t_da_jxc_daysum as da where da.oper_date between @sCurrBegin and @sCurrEnd group by left(branch_no,4) ) as ds_curr on ds_curr.branch_no = a.branch_no 
	left join (select left(branch_no,4) branch_no, isnull(SUM(da.pos_amt - da.pos_ret_amt),0) as amount from t_da_jxc_daysum as da where da.oper_date between @sForwardBegin and @sForwardEnd group by left(branch_no,4) ) as ds_forw on ds_forw.branch_no = a.branch_no 
)
,sale_amount as 
(
	--实际销售额 实际销售额 = 月销售额 - 券使用金额 
	select a.branch_no, (m.month_amount_curr - g.gift_amount_curr) as sale_amount_curr, (m.month_amount_forward - g.gift_amount_forward) as sale_amount_forward   
	from bd as a 
	left join month_amount as m on m.branch_no = a.branch_no 
	left join gift_amount as g on g.branch_no = a.branch_no 
),
lst as 
(
	select 
		a.branch_no,a.branch_name, 
		b.new_vips_curr as new_vips, (case when isnull(b.new_vips_forward,0) = 0 then 0 else ((b.new_vips_curr - b.new_vips_forward) * 1.00 / b.new_vips_forward) end) new_vipsbasis,
		c.gift_sums_curr as gift_sums, (case when isnull(c.gift_sums_forward,0) = 0 then 0 else ((c.gift_sums_curr - c.gift_sums_forward) * 1.00 / c.gift_sums_forward) end) gift_sumsbasis,   
		d.sendgift_amount_curr as sendgift_amount, (case when isnull(d.sendgift_amount_forward,0) = 0 then 0 else ((d.sendgift_amount_curr - d.sendgift_amount_forward) / d.sendgift_amount_forward * 1.00) end) sendgift_amountbasis,   
		e.gift_nums_curr as gift_nums, (case when isnull(e.gift_nums_forward,0) = 0 then 0 else ((e.gift_nums_curr - e.gift_nums_forward) * 1.00 / e.gift_nums_forward) end) gift_numsbasis,
		f.gift_amount_curr as gift_amount, (case when isnull(f.gift_amount_forward,0) = 0 then 0 else ((f.gift_amount_curr - f.gift_amount_forward) / f.gift_amount_forward * 1.00) end) gift_amountbasis,
		g.vipgift_nums_curr as vipgift_nums, (case when isnull(g.vipgift_nums_forward,0) = 0 then 0 else ((g.vipgift_nums_curr - g.vipgift_nums_forward) * 1.00 / g.vipgift_nums_forward) end) vipgift_numsbasis,  
		h.vipgift_amount_curr as vipgift_amount, (case when isnull(h.vipgift_amount_forward,0) = 0 then 0 else ((h.vipgift_amount_curr - h.vipgift_amount_forward) / h.vipgift_amount_forward * 1.00) end) vipgift_amountbasis, 
		i.month_amount_curr as month_amount, (case when isnull(i.month_amount_forward ,0) = 0 then 0 else ((i.month_amount_curr - i.month_amount_forward)/ i.month_amount_forward * 1.00) end) as month_amountbasis,
		j.sale_amount_curr as sale_amount, (case when isnull(j.sale_amount_forward ,0) = 0 then 0 else ((j.sale_amount_curr - j.sale_amount_forward)/ j.sale_amount_forward * 1.00) end) as sale_amountbasis 
	from bd as a 
	left join new_vips as b on b.branch_no = a.branch_no 
	left join gift_sums as c on c.branch_no = a.branch_no 
	left join sendgift_amount as d on d.branch_no = a.branch_no 
	left join gift_nums as e on e.branch_no = a.branch_no 
	left join gift_amount as f on f.branch_no = a.branch_no 
	left join vipgift_nums as g on g.branch_no = a.branch_no 
	left join vipgift_amount as h on h.branch_no = a.branch_no 
	left join month_amount as i on i.branch_no = a.branch_no 
	left join sale_amount as j on j.branch_no = a.branch_no 
)
select 
	branch_no,branch_name
	,new_vips,round(new_vipsbasis,4) new_vipsbasis,gift_sums,round(gift_sumsbasis,4) gift_sumsbasis,round(sendgift_amount,4) sendgift_amount,round(sendgift_amountbasis,4) sendgift_amountbasis,gift_nums,round(gift_numsbasis,4) gift_numsbasis
	,round(gift_amount,4) gift_amount,round(gift_amountbasis,4) gift_amountbasis,vipgift_nums,round(vipgift_numsbasis,4) vipgift_numsbasis,round(vipgift_amount,4) vipgift_amount,round(vipgift_amountbasis,4) vipgift_amountbasis
	,round(month_amount,4) month_amount,round(month_amountbasis,4) month_amountbasis,round(sale_amount,4) sale_amount,round(sale_amountbasis,4) sale_amountbasis
into #__RptMonthOnMonthBasisBranch 
from lst 
");

            // The condition here must stay identical to the one in GetParams that adds @branch_no.
            // Otherwise the SQL references a parameter that was never supplied, or a parameter is
            // supplied that the SQL never uses.
            StringBuilder whereSql = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The filter is placed inside the bd CTE, and every other CTE left-joins to bd, so
                // it limits all figures to the matching branches.
                whereSql.Append(" AND a.branch_no LIKE @branch_no");
            }

            // With no branch filter, {0} becomes an empty string and bd keeps every branch whose
            // trade_type is in the listed set.
            string preSql = string.Format(sql.ToString(), whereSql);
            return preSql;
        }

        /// <summary>
        /// 执行语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // This text is read only after the pre-batch has filled the temp table. Query and
            // QuerySum both prepend that batch and wrap this select as the CTE det.
            string querySql = @" 
select 
	branch_no,branch_name
	,new_vips,new_vipsbasis,gift_sums,gift_sumsbasis,sendgift_amount,sendgift_amountbasis,gift_nums,gift_numsbasis
	,gift_amount,gift_amountbasis,vipgift_nums,vipgift_numsbasis,vipgift_amount,vipgift_amountbasis
	,month_amount,month_amountbasis,sale_amount,sale_amountbasis  
from #__RptMonthOnMonthBasisBranch as a 
";
            return querySql;
        }

        /// <summary>
        /// 求和字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Only count and amount columns are totalled. The basis ratios are left out, so the
            // summary row carries no ratio values from this select. The text is inserted after
            // "COUNT(1) AS total," in QuerySum.
            return @"
	sum(new_vips) as new_vips,sum(gift_sums) as gift_sums,sum(sendgift_amount) as sendgift_amount,sum(gift_nums) as gift_nums
	,sum(gift_amount) as gift_amount,sum(vipgift_nums) as vipgift_nums,sum(vipgift_amount) as vipgift_amount 
	,sum(month_amount) as month_amount,sum(sale_amount) as sale_amount   
                     ";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // The batch reads @monthDate to set both month windows, and only this block declares
            // it, so callers must send a non-empty monthDate.
            if (conditions.ContainsKey("monthDate") && !string.IsNullOrEmpty(conditions["monthDate"].ToObject<string>().Trim()))
            {
                DateTime? month = conditions["monthDate"].ToObject<DateTime?>();
                // If the token is non-empty but converts to a null DateTime, the report falls back
                // to this date and its preceding month.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (month.HasValue)
                {
                    beginTime = month.Value;
                }
                sqlParams.Add(new SqlParameter("@monthDate", beginTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A percent sign is appended so the LIKE in bd matches on prefix. For example,
                // "01" matches both "01" and "0105".
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return sqlParams;
        }

        /// <summary>
        /// 默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Used when the caller passes no sort, or a sort that fails the single-word check in
            // Query.
            return "branch_no";
        }

        public override List<RptMonthOnMonthBasisBranchDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc,
            Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The pre-batch and the select are built separately and then joined below. The select
            // depends on the temp table that the pre-batch creates in the same batch.
            string preSql = GetSqlPreString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> sqlParams = GetParams(conditions, time);
            string defaultOrderBy = GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                // The caller's filter passes through SafeFilter and is appended as an AND clause
                // inside ret. It is applied before the paging bounds, so row numbers count
                // filtered rows only.
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            //设置sql字符串参数
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string sortStr = defaultOrderBy;
            // A caller sort is accepted only if it is a single run of word characters such as
            // "gift_amount". Anything else falls back to branch_no. ASC or DESC is still appended
            // whenever sort is non-empty, even when the fallback column is used.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^\w+$"))
            {
                sortStr = sort;
            }

            // Statement order: the pre-batch fills the temp table, det selects from it, and ret
            // numbers the rows by the chosen sort. The outer select then keeps rows with rn
            // between the bounds, both ends included. For example, beginPosition 21 and
            // endPosition 40 return the second page of 20 rows. A missing bound drops that side of
            // the range. ARITHABORT is switched on for the statement and off again at its end.
            string wrapSql = string.Format(
                    @"set ARITHABORT ON; {0} ; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF ",
                    preSql,
                    sql,
                    sortStr,
                    !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                    !string.IsNullOrEmpty(filter) ? (string.Format("AND {0}", filter)) : "",
                    beginPosition.HasValue ? (string.Format(" AND rn >= {0}", beginPosition.Value)) : "",
                    endPosition.HasValue ? (string.Format(" AND rn <= {0}", endPosition.Value)) : ""
                    );

            // The read runs under ReadUncommitted, so figures may include rows that other
            // transactions have not yet committed.
            using (var tx = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var det = Repository.Database.SqlQuery<RptMonthOnMonthBasisBranchDTO>(wrapSql, sqlParams.ToArray());
                    // ToList forces the query to run and load all rows while the transaction is
                    // still open. The commit only happens after the rows are in memory.
                    List<RptMonthOnMonthBasisBranchDTO> glist = det.ToList();
                    tx.Commit();
                    return glist;
                }
                catch (Exception ex)
                {
                    tx.Rollback();
                    // "throw ex" rethrows after the rollback. The stack trace then starts from
                    // this line rather than from the original failure point.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Builds the report's total row from the single row that QuerySum returns. The row count
        /// sets total, and the summed columns are copied into reportSum.row by SyncPropertyValue.
        /// </summary>
        public override ReportSumDTO<RptMonthOnMonthBasisBranchDTO> CreateReportSum(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptMonthOnMonthBasisBranchDTO> reportSum = new ReportSumDTO<RptMonthOnMonthBasisBranchDTO>();
            DataTable dt = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            // When QuerySum returns no table or no rows, reportSum keeps the state the constructor
            // gave it. Only the timestamp is set below.
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                // total is the COUNT(1) of det after the filter. It is the number of branch rows,
                // not a sum of any figure.
                reportSum.total = SIConverter.TryInt(row["total"]);
                SyncPropertyValue(reportSum.row, row);
                // 若前台需要查看每行单独汇总，增加额外属性处理即可
                reportSum.row.level = 0;
            }
            // The timestamp is set on every call, whether or not a summary row was found.
            reportSum.time = DateTime.Now;

            return reportSum;
        }

        /// <summary>
        /// 查询汇总
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Uses the same pre-batch, select and parameters as Query, so the totals cover the
            // same month windows and branch filter. No sort or paging is applied, so the totals
            // cover all filtered rows.
            string preSql = GetSqlPreString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSql = GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            // time is passed as null because GetParams builds the parameters from conditions only.
            List<SqlParameter> sqlParams = GetParams(conditions, null);
            //设置sql字符串参数
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // The sum columns are prefixed with a comma so they follow "COUNT(1) AS total". If
            // GetSumSqlString returned an empty string, only total would be selected. The filter
            // is the same AND clause that Query uses.
            string wrapSql =
                string.Format(@"set ARITHABORT ON; {0} ;WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  ",
                preSql,
                    sql,
                    (!string.IsNullOrEmpty(sumSql) ? "," + sumSql : ""),
                    !string.IsNullOrEmpty(filter) ? (string.Format("AND {0}", filter)) : ""
                    );

            // A new connection is opened from the repository's connection string instead of using
            // Repository.Database. The temp table built here belongs to this connection's session
            // and is created and read within this one command.
            using (SqlConnection conn = new SqlConnection(Repository.Database.Connection.ConnectionString))
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // As in Query, the read runs under ReadUncommitted inside an explicit transaction
                // that is committed once the table is filled.
                using (SqlTransaction tx = conn.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        SqlCommand cmd = new SqlCommand(wrapSql, conn, tx);
                        // The timeout is 360 seconds, which covers the full pre-batch: every CTE
                        // scans the coupon, member and daily-sales tables for two months.
                        cmd.CommandTimeout = 360;
                        cmd.Parameters.AddRange(sqlParams.ToArray());
                        DataTable ret = new DataTable();
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        // Fill runs the whole multi-statement text and loads the one result set
                        // that the final SELECT produces into ret.
                        sda.Fill(ret);
                        tx.Commit();
                        return ret;
                    }
                    catch (Exception ex)
                    {
                        tx.Rollback();
                        // The rollback runs before the exception is rethrown. "throw ex" resets
                        // the stack trace to this point, as in Query.
                        throw ex;
                    }
                }
            }
        }
    }
}
