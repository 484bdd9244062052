/*
 * Builds a per-branch sales, cost and profit report in two ways. The overrides supply one SQL
 * text, a set of parameters for it, a totals expression and a default sort column. The SQL text
 * has a {0} slot that holds a permission clause chosen from the operator and the login branch.
 * Query instead passes the filters, the same permission inputs and paging values to a stored
 * procedure and returns its DataSet. Both paths read branch_no, branch_clsno, beginDate and
 * endDate from the conditions dictionary, but they send absent values differently: GetParams sends
 * DBNull, while Query sends empty strings.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Report rows are keyed on four-character branch codes. Some columns roll sales from longer
    /// codes up to their four-character prefix and some do not, as noted at the query.
    /// </summary>
    public class MRptBranchSaleReportAppService : BasePhoneReportAppService<MRptBranchSaleReportDTO>
	{
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Collects the permission clause that replaces {0}, the last token of the outer WHERE.
            // Every fragment starts with AND so that it extends that WHERE.
            StringBuilder sbWhere = new StringBuilder();
			// Subquery b sums t_da_jxc_daysum rows that have an item in t_bd_item_info and some
			// nonzero activity. It groups by the full daysum branch_no, so only rows whose code
			// equals the four-character branch count. Subquery c nets t_rm_saleflow sales, where
			// sell_way A adds and B subtracts. Subquery d sums PI sheets from t_im_flow on days
			// that also have daysum rows. Both c and d group on the first four characters, so
			// sub-branch rows roll up.
			string sql = @"select a.branch_no ,a.branch_name ,
isnull(b.so_qty,0) as so_qty,isnull(b.so_amt,0)  as so_amt,
--成本金额
isnull(b.avg_cost_amt,0)  as cost_amt,
--毛利
isnull(b.avg_cost_amt,0) as avg_cost_amt,isnull(b.avg_profit_amt,0)  as profit_amt,
--毛利率
isnull(CASE b.so_amt WHEN 0 THEN 0 ELSE b.avg_profit_amt / b.so_amt END,0) as profit_rate,
--门店费用
(select ISnull(SUM(fee_amount*inout_flag),0) from t_fm_cash_master aa with(nolock), t_fm_cash_detail bb with(nolock)
 where aa.sheet_no = bb.sheet_no and aa.approve_flag='1'
 and aa.trans_no='AO' and aa.branch_no=a.branch_no and  
 ( convert(varchar(10),@endDate) >=  convert(varchar(10),aa.work_date,121) )  AND 
 ( convert(varchar(10),@beginDate ) <=  convert(varchar(10),aa.work_date,121)) )  
 as branch_cost,
--净利润
netprofit_amt = isnull( 
	(isnull(b.avg_profit_amt,0)
	--(select ISnull(SUM(fee_amount*inout_flag),0) from t_fm_cash_master aa with(nolock), t_fm_cash_detail bb with(nolock) 
    -- where aa.sheet_no = bb.sheet_no and aa.approve_flag='1' 
    -- and aa.trans_no='AO' and aa.branch_no=a.branch_no and  
    -- ( convert(varchar(10),@endDate) >=  convert(varchar(10),aa.work_date,121) )  AND 
    -- ( convert(varchar(10),@beginDate ) <=  convert(varchar(10),aa.work_date,121)) )
     ),0),
--销售扣补金额
isnull(b.kb_sale_amt,0) as kb_sale_amt,
--门店人效
case when ISNULL(a.oper_num,0)=0 then isnull(c.sale_amt,0) else isnull(c.sale_amt,0)/ISNULL(a.oper_num,1) end as rj_amt,
case when isnull(c.sale_amt,0)=0 then 0 else  ISNULL(a.oper_num,0) end as oper_num,
case when isnull(c.sale_amt,0)=0 then 0 else  ISNULL(a.area,0) end as area,
--门店平效
case when ISNULL(a.area,0)=0 then isnull(c.sale_amt,0) else isnull(c.sale_amt,0)/ISNULL(a.area,1) end as branch_amt,
d.pi_amt as pi_amt,
--总营业额
 (isnull(b.so_amt,0)/(SELECT sum(so_amt + pos_amt - pos_ret_amt ) FROM t_da_jxc_daysum sd with(nolock) INNER JOIN t_bd_branch_info br with(nolock)
on sd.branch_no=br.branch_no WHERE  sd.oper_date 
between @beginDate and @endDate AND (@branch_no is null or sd.branch_no like @branch_no)
and not (sd.pos_qty = 0 and sd.pos_amt = 0 and sd.pos_ret_qty = 0 and sd.pos_send_qty = 0 and sd.so_qty = 0 and sd.so_amt = 0 )
AND  (@branch_clsno is null or br.branch_clsno=@branch_clsno) ))AS sela_rat
from t_bd_branch_info a  with(nolock) 
left join	(
				SELECT sum(t_da_jxc_daysum.so_qty + pos_qty - pos_ret_qty + pos_send_qty) as so_qty,
                sum(t_da_jxc_daysum.so_amt + pos_amt - pos_ret_amt ) as so_amt,
                sum(t_da_jxc_daysum.avg_cost_amt) as avg_cost_amt,   
                sum(t_da_jxc_daysum.avg_profit_amt + isnull(t_da_jxc_daysum.kb_amt2,0)) as avg_profit_amt,   
			    t_da_jxc_daysum.branch_no ,isnull(sum(isnull(t_da_jxc_daysum.kb_amt2,0)),0) as kb_sale_amt
			    FROM t_da_jxc_daysum with(nolock),t_bd_item_info with(nolock)
                where ( t_da_jxc_daysum.item_no = t_bd_item_info.item_no) AND
                ( convert(varchar(10),@endDate) >= convert(datetime,t_da_jxc_daysum.oper_date) )  AND 
                ( convert(varchar(10),@beginDate  ) <= convert(datetime,t_da_jxc_daysum.oper_date) )  
                and (isnull(t_da_jxc_daysum.pos_qty,0) <> 0  or isnull(t_da_jxc_daysum.so_amt,0)<>0 or isnull(t_da_jxc_daysum.pos_amt,0)<>0 or isnull(t_da_jxc_daysum.pos_ret_qty,0)<>0 or isnull(t_da_jxc_daysum.so_qty,0)<>0 
                     or isnull(t_da_jxc_daysum.pos_send_qty,0) <> 0 or isnull(t_da_jxc_daysum.kb_amt2,0) <> 0)
				AND (@branch_no is null or t_da_jxc_daysum.branch_no like @branch_no ) 
                GROUP BY t_da_jxc_daysum.branch_no) b 
on b.branch_no = a.branch_no  
left outer join 
(
    select SUM(case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money  else 0 end) as sale_amt,
    left(b.branch_no,4) as branch_no
    from t_rm_saleflow a with(nolock)
    inner join t_bd_branch_info b with(nolock) on left(a.branch_no,4)=left(b.branch_no,4) and LEN(b.branch_no)=4  AND (@branch_no is null or b.branch_no like @branch_no )
    where convert(varchar(10),a.oper_date,121) between @beginDate and @endDate 
    group by left(b.branch_no,4)
)c on a.branch_no=c.branch_no
LEFT JOIN 
(
	select SUBSTRING(a.branch_no,1,4) as branch_no,SUM( a.pi_amt) as pi_amt
	from  
	(select t_im_flow.branch_no as branch_no,
		(select branch_name 
		 from t_bd_branch_info with(nolock)
		 where branch_no = t_im_flow.branch_no ) branch_name,
		 convert(char(10),t_im_flow.oper_date,121) oper_date,
		 sum(case trans_no when 'PI' then sheet_amt else 0 end) pi_amt,
		 sum(case trans_no when 'RO' then sheet_amt else 0 end) ro_amt,
		 sum(case trans_no when 'SO' then sheet_amt when 'SI' then real_qty * price else 0 end) so_amt,
		 sum(case trans_no when 'RI' then sheet_amt else 0 end) ri_amt,
		 sum(case when trans_no = 'PT' and isnull(sale_way, '') <> 'C' then (CASE  sale_way WHEN 'B' THEN -sheet_amt ELSE sheet_amt END) else 0 end) pos_amt,
		 (select count(distinct flow_no) from t_rm_payflow 
		 where  branch_no  =  t_im_flow.branch_no  
		 and convert(char(10),oper_date,121) = convert(char(10),t_im_flow.oper_date,121) ) pos_sumsheet
		from t_im_flow  with(nolock)
		WHERE 1=1 and convert(char(10),t_im_flow.oper_date,121) between @beginDate and @endDate
		and  (@branch_no is null or branch_no  like @branch_no)
		group by t_im_flow.branch_no,convert(char(10),t_im_flow.oper_date,121)
	) a,
	(select LEFT(branch_no,4) as branch_no,oper_date,sum(avg_profit_amt) as avg_profit_amt 
		from  t_da_jxc_daysum with(nolock)  
		where (@branch_no is null or branch_no like @branch_no) and (oper_date between @beginDate and @endDate ) 
		group by LEFT(branch_no,4),oper_date
	)b
	WHERE 1=1 and LEFT(a.branch_no,4) = LEFT(b.branch_no,4) 
	and (a.pi_amt <>0 or a.ro_amt <> 0 or a.so_amt <> 0 or a.ri_amt <>0 or a.pos_amt <> 0 or a.pos_sumsheet <> 0 or b.avg_profit_amt <> 0 )
	and a.oper_date = b.oper_date 	  
	GROUP BY SUBSTRING(a.branch_no,1,4)
) d on a.branch_no=d.branch_no
where len(a.branch_no) = 4 AND (@branch_no is null or a.branch_no like @branch_no ) AND ISNULL(a.IsClose,0)=0 
 AND (@branch_clsno is null or a.branch_clsno=@branch_clsno) {0}";


            // grantBranch is spliced into the SQL text as it stands, so it must already have valid
            // SQL literal syntax; in the area-login case it must be a valid list. Query strips
            // single quotes from the same value before binding it as a parameter.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no permission clause and sees every branch the other filters
            // allow.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees the branches whose branch_header is the grant, plus
                        // the granted branch itself when its trade_type is 1. Any other branch
                        // sees only its own code.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // An empty grant matches nothing, so the report comes back empty rather
                        // than unfiltered.
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbWhere.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }


            }

            // string.Format treats any other brace in the SQL as a placeholder, so braces added to
            // the query text must be doubled.
            string result = string.Format(sql, sbWhere.ToString());
            return result;
        }
        /// <summary>
        /// Runs the stored procedure pr_getMRptBranchSale directly and returns its result sets in
        /// one DataSet; this path does not use GetSqlString or GetParams. The connection string
        /// comes from the repository, which must be a System.Data.Entity.DbContext. A new
        /// connection is created on each call, and SqlDataAdapter.Fill opens and closes it.
        /// </summary>
        public virtual DataSet Query(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Here the grant is bound as a parameter rather than spliced into text, so its single
            // quotes are removed and its surrounding whitespace is trimmed.
            grantBranch = grantBranch.Replace("'", "").Trim();
            SqlParameter[] parameters = {
					new SqlParameter("@branch_no", SqlDbType.NVarChar),
                    new SqlParameter("@branch_clsno", SqlDbType.NVarChar),
					new SqlParameter("@beginDate", SqlDbType.Char),
					new SqlParameter("@endDate", SqlDbType.Char),
                    new SqlParameter("@currentOperId", SqlDbType.NVarChar),
                    new SqlParameter("@currentBranchNo", SqlDbType.NVarChar),
                    new SqlParameter("@isAreaLogin", SqlDbType.Int),
                    new SqlParameter("@IsBranchHeader", SqlDbType.Int),
                    new SqlParameter("@grantBranch", SqlDbType.NVarChar),
                    new SqlParameter("@pageIndex", SqlDbType.Int),
                    new SqlParameter("@pageSize", SqlDbType.Int)
                                       };
            // A missing or blank branch_no or branch_clsno is sent as an empty string rather than
            // DBNull, unlike in GetParams.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters[0].Value = conditions["branch_no"].ToObject<string>();
            }
            else
            {
                parameters[0].Value = "";
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters[1].Value = conditions["branch_clsno"].ToObject<string>();
            }
            else
            {
                parameters[1].Value = "";
            }
            // Dates are parsed with Convert.ToDateTime under the current culture and sent as
            // yyyy-MM-dd text. A missing or blank date falls back to today, so with neither date
            // given the report covers the current day. A date that cannot be parsed throws
            // FormatException.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                parameters[2].Value = Convert.ToDateTime(conditions["beginDate"].ToObject<string>()).ToString("yyyy-MM-dd");
            }
            else
            {
                parameters[2].Value = DateTime.Now.ToString("yyyy-MM-dd");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                parameters[3].Value = Convert.ToDateTime(conditions["endDate"].ToObject<string>()).ToString("yyyy-MM-dd");
            }
            else
            {
                parameters[3].Value = DateTime.Now.ToString("yyyy-MM-dd");
            }
            parameters[4].Value = currentOperId;
            parameters[5].Value = currentBranchNo;
            parameters[6].Value = isAreaLogin ? 1 : 0;
            parameters[7].Value = IsBranchHeader(currentBranchNo) ? 1 : 0;
            parameters[8].Value = grantBranch;
            // pageIndex and pageSize are required: a missing key throws KeyNotFoundException, and
            // a non-numeric value throws FormatException.
            parameters[9].Value = Convert.ToInt32(conditions["pageIndex"].ToObject<string>());
            parameters[10].Value = Convert.ToInt32(conditions["pageSize"].ToObject<string>());
            string sql = "exec [dbo].[pr_getMRptBranchSale] @branch_no,@branch_clsno,@beginDate,@endDate,@currentOperId,@currentBranchNo,@isAreaLogin,@IsBranchHeader,@grantBranch,@pageIndex,@pageSize";
            SqlCommand sqlCommand = new SqlCommand(sql, new SqlConnection(((System.Data.Entity.DbContext)this.Repository).Database.Connection.ConnectionString));
            // Allows the procedure up to 360 seconds before the command times out.
            sqlCommand.CommandTimeout = 360;
            sqlCommand.Parameters.AddRange(parameters);
            DataSet ds = new DataSet();
            SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
            adapter.Fill(ds);
            return ds;

        }
        /// <summary>
        /// Supplies the parameters read by the text from GetSqlString. An absent branch_no or
        /// branch_clsno is sent as DBNull, so the SQL's "is null" tests let every branch through.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % turns the code into a prefix match; for example, 01 becomes 01%.
                // Size 6 truncates longer values, so a six-character code loses its % and matches
                // exactly.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                parms.Add(new SqlParameter("@branch_no", DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            // The caller's text is passed unchanged. The SQL compares it against style 121 text
            // and against datetime values, so it should be in yyyy-mm-dd form.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 10 });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 10 });
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 10 });
            }
            else
            {
                parms.Add(new SqlParameter("@branch_clsno", DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 10 });
            }
            return parms;
        }
        /// <summary>
        /// Builds the totals row. rj_amt divides by oper_num counting 0 as 1; for example, 1000 of
        /// sales with staff counts 0 and 4 gives 1000 / 5 = 200. branch_amt divides by SUM(area),
        /// counting a zero total as 1.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Totals recompute rj_amt and branch_amt from SUM(so_amt), whereas each row divides
            // the saleflow total c.sale_amt. The totals row is therefore not a sum of the row
            // values.
            return @"SUM(netprofit_amt) netprofit_amt,SUM(so_amt) so_amt,SUM(kb_sale_amt) kb_sale_amt,SUM(branch_cost) branch_cost,
             (SUM(so_amt)/SUM(case oper_num when 0 then 1 else oper_num end)) rj_amt,(SUM(so_amt)/(case SUM(area) when 0 then 1 else SUM(area) end))  branch_amt";
        }
        protected override string GetDefaultSort()
        {
            return "netprofit_amt";
        }
	}
    /// <summary>
    /// Property names equal the column aliases of the query from GetSqlString.
    /// </summary>
    public class MRptBranchSaleReportDTO : BasePhoneReportDTO
	{

        public string branch_no {get;set;}

        public string branch_name {get;set;}

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? so_qty { get; set; }

        public decimal? so_amt {get;set;}

        public decimal? cost_amt { get; set; }

        /// <summary>
        /// Daysum average profit plus kb_amt2, so it already includes the amount reported as
        /// kb_sale_amt.
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// A fraction, not a percentage: profit 30 on sales 120 gives 0.25, and zero sales give 0.
        /// </summary>
        public decimal? profit_rate { get; set; }

        /// <summary>
        /// Signed sum of fee_amount times inout_flag over approved AO cash sheets whose work date
        /// falls within the range.
        /// </summary>
        public decimal? branch_cost {get;set;}

        /// <summary>
        /// Holds the same value as profit_amt, because the query computes it from avg_profit_amt
        /// alone.
        /// </summary>
        public decimal? netprofit_amt { get; set; }

        /// <summary>
        /// 销售扣补金额
        /// </summary>
        public decimal? kb_sale_amt {get;set;}

        /// <summary>
        /// Saleflow sales per staff member: 1000 of sales with 4 staff gives 250, and with no staff
        /// recorded the result is the full 1000.
        /// </summary>
        public decimal? rj_amt { get; set; }

        /// <summary>
        /// Saleflow sales per unit of area; a zero area returns the sales total itself.
        /// </summary>
        public decimal? branch_amt { get; set; }

        public decimal? pi_amt { get; set; }

        /// <summary>
        /// This branch's so_amt divided by the daysum turnover of all branches that match the
        /// branch_no and class filters in the range. It is null when that total is null.
        /// </summary>
        public decimal? sela_rat { get; set; }
	}
     /// <summary>
     /// Chart row whose profit_rate is computed in code. The no and name properties expose the
     /// branch code and branch name under generic names.
     /// </summary>
     public class MRptChartBranchStartSellDTO : EVMETOR.ESHOP5.Application.Core.BasePhoneReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? profit_rate
        {
            // Returns 0 when sales or profit is null or zero; otherwise it returns profit over
            // sales, so 30 on 120 gives 0.25.
            get { return ((sale_amt == 0 || sale_amt == null) ? 0 : (profit_amt == null || profit_amt == 0 ? 0 : profit_amt.Value / sale_amt.Value)); }
        }
        public string no
        {
            get { return this.branch_no; }
        }
        public string name
        {
            get { return this.branch_name; }
        }
        public Decimal sumamt { get; set; }
    }
}
