/*
 * Builds a one-row report that compares the month containing a requested date with the month
 * before it. The figures are new members, coupons issued and redeemed, and sales. GetSqlPreString
 * emits T-SQL that derives both months' boundaries from @monthDate, totals each metric per branch,
 * sums across branches with a growth ratio, and writes that single row into a session temp table;
 * GetSqlString reads the row back. Query and QuerySum send both pieces in one batch, so the temp
 * table exists when the read runs. Query adds paging, sorting and filtering, and QuerySum adds a
 * count and column sums. GetParams supplies @monthDate, which every batch reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
	/// <summary>
	/// Each plain field holds the current month's total across all selected branches, and its
	/// matching ...basis field holds the growth ratio against the previous month, rounded to four
	/// places. Property names equal the temp table's column names, which is how SqlQuery fills
	/// them.
	/// </summary>
	public class RptMonthOnMonthBasisNoBranchDTO : BaseReportDTO
	{
		public int? new_vips { get; set; }
		/// <summary>
		/// Ratio rule used for every ...basis field: (current − previous) / (previous × 1.00), or 0
		/// when the previous total is zero or NULL. The × 1.00 makes integer counts divide as
		/// decimals. Example: 40 new members last month and 50 this month give (50 − 40) / 40.00 =
		/// 0.25.
		/// </summary>
		public decimal? new_vipsbasis { get; set; }

		public int? gift_sums { get; set; }
		public decimal? gift_sumsbasis { get; set; }

		public decimal? sendgift_amount { get; set; }
		public decimal? sendgift_amountbasis { get; set; }

		public int? gift_nums { get; set; }
		public decimal? gift_numsbasis { get; set; }

		public decimal? gift_amount { get; set; }
		public decimal? gift_amountbasis { get; set; }

		public int? vipgift_nums { get; set; }
		public decimal? vipgift_numsbasis { get; set; }

		public decimal? vipgift_amount { get; set; }
		public decimal? vipgift_amountbasis { get; set; }

		public decimal? month_amount { get; set; }
		public decimal? month_amountbasis { get; set; }

		/// <summary>
		/// Computed per branch as month_amount minus gift_amount before summing, so it goes
		/// negative when redeemed coupon value exceeds sales.
		/// </summary>
		public decimal? sale_amount { get; set; }
		public decimal? sale_amountbasis { get; set; }
	}
	public class RptMonthOnMonthBasisNoBranchAppService : BaseReportAppService<RptMonthOnMonthBasisNoBranchDTO>
	{
		IVipSettingService _sysVipSet;
		public RptMonthOnMonthBasisNoBranchAppService()
		{
			_sysVipSet = new VipSettingService();
		}
		/// <summary>
		/// Returns the T-SQL that fills #__RptMonthOnMonthBasisNoBranch; this implementation reads
		/// none of its arguments, so the branch set depends only on the trade_type list in the bd
		/// CTE. It first drops any existing copy of the temp table, so a second run on the same
		/// connection does not fail on SELECT INTO. The text passes through string.Format, so any
		/// literal brace added to the SQL must be doubled; {0} is its only placeholder.
		/// </summary>
		protected virtual String GetSqlPreString(Dictionary<String, JToken> conditions, String currentOperId,
		String currentBranchNo, String currentBranchTradeType, Boolean isAreaLogin, String currentAreaNo)
		{
			StringBuilder sbld = new StringBuilder();
			// Moving back (day of month − 1) days gives the month's first day, and adding a month
			// then subtracting one day gives its last; a date on day 15 moves back 14 days. The
			// forward (previous) month repeats this from @monthDate minus one month. Each metric
			// CTE left-joins every bd branch to that branch's count or sum for both months, with
			// isnull turning absent branches into 0. Sales rows are matched on the first four
			// characters of their branch_no and their oper_date is compared with yyyy-mm-dd
			// strings. lst has no GROUP BY, so it always yields exactly one row.
			sbld.Append(
@"
if object_id('tempdb..#__RptMonthOnMonthBasisNoBranch') is not null drop table #__RptMonthOnMonthBasisNoBranch;  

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
		sum(b.new_vips_curr) as new_vips, (case when isnull(sum(b.new_vips_forward),0) = 0 then 0 else ((sum(b.new_vips_curr) - sum(b.new_vips_forward)) / sum(b.new_vips_forward * 1.00)) end) new_vipsbasis,
		sum(c.gift_sums_curr) as gift_sums, (case when isnull(sum(c.gift_sums_forward),0) = 0 then 0 else ((sum(c.gift_sums_curr) - sum(c.gift_sums_forward)) / sum(c.gift_sums_forward * 1.00)) end) gift_sumsbasis,   
		sum(d.sendgift_amount_curr) as sendgift_amount, (case when isnull(sum(d.sendgift_amount_forward),0) = 0 then 0 else ((sum(d.sendgift_amount_curr) - sum(d.sendgift_amount_forward * 1.00)) / sum(d.sendgift_amount_forward)) end) sendgift_amountbasis,   
		sum(e.gift_nums_curr) as gift_nums, (case when isnull(sum(e.gift_nums_forward),0) = 0 then 0 else ((sum(e.gift_nums_curr) - sum(e.gift_nums_forward)) / sum(e.gift_nums_forward * 1.00)) end) gift_numsbasis,
		sum(f.gift_amount_curr) as gift_amount, (case when isnull(sum(f.gift_amount_forward),0) = 0 then 0 else ((sum(f.gift_amount_curr) - sum(f.gift_amount_forward)) / sum(f.gift_amount_forward * 1.00)) end) gift_amountbasis,
		sum(g.vipgift_nums_curr) as vipgift_nums, (case when isnull(sum(g.vipgift_nums_forward),0) = 0 then 0 else ((sum(g.vipgift_nums_curr) - sum(g.vipgift_nums_forward)) / sum(g.vipgift_nums_forward * 1.00)) end) vipgift_numsbasis,  
		sum(h.vipgift_amount_curr) as vipgift_amount, (case when isnull(sum(h.vipgift_amount_forward),0) = 0 then 0 else ((sum(h.vipgift_amount_curr) - sum(h.vipgift_amount_forward)) / sum(h.vipgift_amount_forward * 1.00)) end) vipgift_amountbasis, 
		sum(i.month_amount_curr) as month_amount, (case when isnull(sum(i.month_amount_forward) ,0) = 0 then 0 else ((sum(i.month_amount_curr) - sum(i.month_amount_forward)) / sum(i.month_amount_forward * 1.00)) end) as month_amountbasis,
		sum(j.sale_amount_curr) as sale_amount, (case when isnull(sum(j.sale_amount_forward) ,0) = 0 then 0 else ((sum(j.sale_amount_curr) - sum(j.sale_amount_forward)) / sum(j.sale_amount_forward * 1.00)) end) as sale_amountbasis 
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
	new_vips,round(new_vipsbasis,4) new_vipsbasis,gift_sums,round(gift_sumsbasis,4) gift_sumsbasis,round(sendgift_amount,4) sendgift_amount,round(sendgift_amountbasis,4) sendgift_amountbasis,gift_nums,round(gift_numsbasis,4) gift_numsbasis
	,round(gift_amount,4) gift_amount,round(gift_amountbasis,4) gift_amountbasis,vipgift_nums,round(vipgift_numsbasis,4) vipgift_numsbasis,vipgift_amount,round(vipgift_amountbasis,4) vipgift_amountbasis
	,round(month_amount,4) month_amount,round(month_amountbasis,4) month_amountbasis,round(sale_amount,4) sale_amount,round(sale_amountbasis,4) sale_amountbasis
into #__RptMonthOnMonthBasisNoBranch
from lst 

");

			// Left empty, so the {0} slot in the bd CTE adds no further branch condition.
			StringBuilder sbldBranchWhere = new StringBuilder();

			var sqlString = string.Format(sbld.ToString(), sbldBranchWhere);
			return sqlString;
		}
		/// <summary>
		/// Reads back the single row written by the pre-statement, so it only works after that SQL
		/// in the same session; Query and QuerySum prepend it for that reason. These columns are
		/// what det exposes to the sort, filter and sum clauses.
		/// </summary>
		protected override String GetSqlString(Dictionary<String, JToken> conditions, String currentOperId,
			String currentBranchNo, String currentBranchTradeType, Boolean isAreaLogin, String currentAreaNo)
		{
			var sqlString = @" 
select 
	new_vips,new_vipsbasis,gift_sums,gift_sumsbasis,sendgift_amount,sendgift_amountbasis,gift_nums,gift_numsbasis
	,gift_amount,gift_amountbasis,vipgift_nums,vipgift_numsbasis,vipgift_amount,vipgift_amountbasis
	,month_amount,month_amountbasis,sale_amount,sale_amountbasis  
from #__RptMonthOnMonthBasisNoBranch as a 
";
			return sqlString;
		}

		/// <summary>
		/// Column sums for the summary row over det; the ...basis ratios are left out because
		/// adding ratios gives no ratio. With one row in the temp table each sum equals that row's
		/// value, or NULL if the filter removes the row.
		/// </summary>
		protected override String GetSumSqlString()
		{

			return @"
	sum(new_vips) as new_vips,sum(gift_sums) as gift_sums,sum(sendgift_amount) as sendgift_amount,sum(gift_nums) as gift_nums
	,sum(gift_amount) as gift_amount,sum(vipgift_nums) as vipgift_nums,sum(vipgift_amount) as vipgift_amount 
	,sum(month_amount) as month_amount,sum(sale_amount) as sale_amount   
                     ";
		}

		protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, DateTime? time)
		{
			List<SqlParameter> paramList = new List<SqlParameter>();
			if (conditions.ContainsKey("monthDate") && !string.IsNullOrEmpty(conditions["monthDate"].ToObject<String>().Trim()))
			{
				DateTime? monthDateParam = conditions["monthDate"].ToObject<DateTime?>();
				DateTime monthDate = new DateTime(1900, 1, 1, 0, 0, 0);
				if (monthDateParam.HasValue)
				{
					monthDate = monthDateParam.Value;
				}
				paramList.Add(new SqlParameter("@monthDate", monthDate));
			}
			return paramList;
		}
		/// <summary>
		/// Used when the caller's sort is empty or fails the character check in Query.
		/// </summary>
		protected override string GetDefaultSort()
		{
			return "new_vips";
		}

		/// <summary>
		/// Builds one batch: the pre-statement, then det wrapping the read, then ret numbering rows
		/// in sort order and keeping those that pass the filter. The final select keeps rn within
		/// the inclusive begin/end bounds; begin 1 and end 20 keep rn 1 through 20. The ';' after
		/// the pre-statement is required because a WITH that starts a CTE must follow a terminated
		/// statement. ARITHABORT is switched on around the whole batch.
		/// </summary>
		public override List<RptMonthOnMonthBasisNoBranchDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<String, JToken> conditions,
			String currentOperId, String currentBranchNo,
			String currentBranchTradeType, Boolean isAreaLogin, String currentAreaNo, DateTime? time)
		{
			//第一步获取相应的查询语句
			string sqlPreString = GetSqlPreString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			List<SqlParameter> paramList = GetParams(conditions, time);
			string defaultSort = GetDefaultSort();
			String filter = string.Empty;
			if (conditions.ContainsKey("filter"))
			{
				// The result of SafeFilter is appended verbatim as an AND condition over det's
				// columns, both here and in QuerySum.
				filter = SafeFilter(conditions["filter"].ToObject<string>());
			}
			// Guards against an override of GetSqlString that returns no read query.
			if (String.IsNullOrEmpty(sqlString))
			{
				throw new ArgumentNullException("sql查询语句", EVMETOR.ESHOP5.Common.Message.ArgNull);
			}

			// Without a caller-supplied sort no direction word is added, so the default sort runs
			// ascending whatever asc says.
			var actualSort = defaultSort;
			// sort is spliced into ORDER BY as text, so it is used only when it consists of word
			// characters, dots, whitespace, commas and square brackets.
			if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\.\s,\[\]]+$"))
			{
				actualSort = sort;
			}

			//第二步，拼接完成的sql查询语句
			var actualSql = string.Format(
			"set ARITHABORT ON; {0} ; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF ",
			sqlPreString,
			sqlString,
			actualSort,
			!string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
			!string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
			beginPosition != null ? string.Format(" AND rn >= {0}",beginPosition.Value) : "",
			endPosition != null ? string.Format(" AND rn <= {0}",endPosition.Value) : "");

			//执行返回结果
			var tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
			try
			{
				// SqlQuery is deferred; ToList runs it inside the ReadUncommitted transaction,
				// before Commit, mapping columns to DTO properties by name.
				var result = this.Repository.Database.SqlQuery<RptMonthOnMonthBasisNoBranchDTO>(actualSql, paramList.ToArray());
				List<RptMonthOnMonthBasisNoBranchDTO> queryResult = result.ToList();
				tran.Commit();
				return queryResult;
			}
			catch (Exception ex)
			{
				// Rolls back before rethrowing so the transaction is not left open on the
				// repository's connection.
				tran.Rollback();
				throw ex;
			}
			finally
			{
				if (tran != null) tran.Dispose();
			}
		}
		/// <summary>
		/// total is COUNT(1) over det after the filter, which is 1 here unless the filter excludes
		/// the single row. The first result row is passed to SyncPropertyValue together with
		/// reportSumResult.row, and level is then set to 0. time is stamped even when no row comes
		/// back.
		/// </summary>
		public override ReportSumDTO<RptMonthOnMonthBasisNoBranchDTO> CreateReportSum(Dictionary<String, JToken> conditions, String currentOperId,
			String currentBranchNo, String currentBranchTradeType, Boolean isAreaLogin, String currentAreaNo)
		{
			ReportSumDTO<RptMonthOnMonthBasisNoBranchDTO> reportSumResult = new ReportSumDTO<RptMonthOnMonthBasisNoBranchDTO>();
			DataTable dt = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			if (dt != null && dt.Rows.Count > 0)
			{
				DataRow dr = dt.Rows[0];
				reportSumResult.total = dr["total"].TryInt();
				SyncPropertyValue(reportSumResult.row, dr);

				reportSumResult.row.level = 0;
			}
			reportSumResult.time = DateTime.Now;

			return reportSumResult;
		}
		/// <summary>
		/// Runs the count-and-sum batch on its own SqlConnection, opened from the repository's
		/// connection string, so the temp table is created and read within that connection's
		/// session. The command timeout is 360 seconds. The connection is closed in finally whether
		/// the fill succeeds or throws.
		/// </summary>
		private DataTable QuerySum(Dictionary<String, JToken> conditions, String currentOperId,
			String currentBranchNo, String currentBranchTradeType, Boolean isAreaLogin, String currentAreaNo)
		{
			//第一步获取相应的查询语句
			string sqlPreString = GetSqlPreString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			string sumSqlString = GetSumSqlString();
			String filter = string.Empty;
			if (conditions.ContainsKey("filter"))
			{
				filter = SafeFilter(conditions["filter"].ToObject<string>());
			}
			// GetParams builds new SqlParameter objects on each call, which matters because a
			// SqlParameter cannot sit in two commands' parameter collections at once.
			List<SqlParameter> paramList = GetParams(conditions, null);
			if (String.IsNullOrEmpty(sqlString))
			{
				throw new ArgumentNullException("sql查询语句", EVMETOR.ESHOP5.Common.Message.ArgNull);
			}

			// sumSqlString is appended after COUNT(1) with a leading comma; an empty string leaves
			// just the count.
			string sql = string.Format(@"set ARITHABORT ON; {0} ;WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  ",
							sqlPreString,
							sqlString,
							!string.IsNullOrEmpty(sumSqlString) ? "," + sumSqlString : "",
							!string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
			SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
			if (conn.State != ConnectionState.Open)
			{
				conn.Open();
			}
			SqlTransaction tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
			try
			{
				var cmd = new SqlCommand(sql,conn,tran);
				cmd.CommandTimeout = 360;
				cmd.Parameters.AddRange(paramList.ToArray());
				DataTable result = new DataTable();
				SqlDataAdapter adapter = new SqlDataAdapter(cmd);
				// Fill executes the command within tran and copies the single result row into
				// result before the commit.
				adapter.Fill(result);
				tran.Commit();
				return result;
			}
			catch (Exception ex)
			{
				tran.Rollback();
				throw ex;
			}
			finally
			{
				if (tran != null) tran.Dispose();
				conn.Close();
			}
		}
	}
}
