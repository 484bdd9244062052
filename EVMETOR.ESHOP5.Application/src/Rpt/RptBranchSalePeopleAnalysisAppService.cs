/*
 * Builds the per-branch staff-efficiency query for four-character branches. Each branch's head
 * count and floor area are joined to its count of distinct trading days and its net sales in the
 * date range, with sell_way 'A' added and 'B' subtracted, and sales per person and per unit of
 * area are derived from them. GetSqlString splices filter fragments into the SQL text, and
 * GetParams supplies the @beginDate, @endDate and @branch_no values it refers to, so both must add
 * @branch_no under the same condition. GetSumSqlString and GetDefaultSort supply the totals
 * expression and the default sort column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 门店销售 = 单店人效分析表服务
    /// </summary>
    public class RptBranchSalePeopleAnalysisAppService : BaseReportAppService<RptBranchSalePeopleAnalysisDTO>
    {
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Both subqueries group sales rows by the first four characters of their branch
            // number, so sub-branch sales roll up to the four-character branch. When oper_num or
            // area is zero, the ratio falls back to the raw sales amount: sales of 12000 with 4
            // people give rjamt 3000, and with 0 people rjamt 12000. {0} filters the outer query,
            // {2} the trading-days subquery (branch info aliased c) and {1} the sales subquery
            // (branch info aliased b).
            string sql = @"select a.branch_no,a.branch_name,ISNULL(a.oper_num,0) as oper_num,isnull(a.area,0) as area,ISNULL(b.saledays,0) as saledays,isnull(c.sale_amt,0) as sale_amt
		                        ,case when ISNULL(a.oper_num,0)=0 then isnull(c.sale_amt,0) else isnull(c.sale_amt,0)/ISNULL(a.oper_num,1) end as rjamt
		                        ,case when ISNULL(a.area,0)=0 then isnull(c.sale_amt,0) else isnull(c.sale_amt,0)/ISNULL(a.area,1) end as branchamt
                        from t_bd_branch_info a 
                        left outer join 
                        (
	                        select left(a.branch_no,4) as branch_no,
		                           count(distinct CONVERT(varchar(10),a.oper_date,121)) as saledays
	                        from t_rm_saleflow a
	                        inner join t_rm_payflow b on a.flow_no = b.flow_no and b.flow_id=1
	                        inner join t_bd_branch_info c on left(a.branch_no,4)=left(c.branch_no,4) and LEN(c.branch_no)=4 {2}
	                        where a.flow_id = 1 and convert(varchar(10),a.oper_date,121) between @beginDate and @endDate 
	                        group by left(a.branch_no,4)
                        )b on a.branch_no=b.branch_no
                        left outer join 
                        (
	                        select SUM(case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money  else 0 end) as sale_amt,left(b.branch_no,4) as branch_no
	                        from t_rm_saleflow a
	                        inner join t_bd_branch_info b on left(a.branch_no,4)=left(b.branch_no,4) and LEN(b.branch_no)=4 {1}
	                        where convert(varchar(10),a.oper_date,121) between @beginDate and @endDate 
	                        group by left(b.branch_no,4)
                        )c on a.branch_no=c.branch_no
                        where LEN(a.branch_no)=4 {0}";

            // sb, sb2 and sb3 fill {0}, {1} and {2}, and each uses the branch-info alias of the
            // query it lands in. Only sb gets the permission filters below, so the subqueries are
            // narrowed by nothing but the optional branch_no prefix.
            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            StringBuilder sb3 = new StringBuilder();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.branch_no like @branch_no ");
                sb2.Append(" AND b.branch_no like @branch_no ");
                sb3.Append(" AND c.branch_no like @branch_no ");
            }
            //销售单店人效表 判断权限
            string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // No branch scoping is added for operator id "1001". In every other case, an empty
            // branchNos adds " AND 1=2", which leaves the outer query with no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        // For a header branch the rows are the branches whose branch_header equals
                        // the granted value, plus the trade_type '1' branch with that number;
                        // otherwise only the granted branch itself.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.AppendFormat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchNos);
                        }
                        else
                        { sb.AppendFormat(" AND left(a.branch_no,4)={0}", branchNos); }
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {   //大区
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        // Here branchNos is spliced in as an IN list, whereas the branch-login
                        // cases above use it as a single value.
                        sb.AppendFormat(" AND left(a.branch_no,4) IN({0})", branchNos);
                        //不是贸易公司
                        sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    { sb.Append(" AND 1=2"); }
                }
                else if (currentBranchNo == "0000")
                {
                    //用户门店为总部且没有权限 不为大区用户
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        // With grants, branches under any header other than "0000" and all
                        // trade_type '1' branches are excluded.
                        sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    { sb.Append(" AND 1=2"); }
                }
            }
            string cdString = sb.ToString();
            string cdString2 = sb2.ToString();
            string cdString3 = sb3.ToString();

            string sqlString = string.Format(sql, cdString, cdString2, cdString3);
            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            // Ratios in the totals row are recomputed from the summed columns, not summed per
            // branch. Sales of 10000 over 2 people and 6000 over 1 give rjamt 16000/3 ≈ 5333.33,
            // where summing the row ratios would give 11000.
            return @"sum(oper_num) as oper_num,sum(area) as area,sum(saledays) as saledays,sum(sale_amt) as sale_amt,case when ISNULL(sum(oper_num),0)=0 then isnull(sum(sale_amt),0) else isnull(sum(sale_amt),0)/ISNULL(sum(oper_num),1) end as rjamt
                    ,case when ISNULL(sum(area),0)=0 then isnull(sum(sale_amt),0) else isnull(sum(sale_amt),0)/ISNULL(sum(area),1) end as branchamt ";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> listParams = new List<System.Data.SqlClient.SqlParameter>();

            // A missing or blank date falls back to these bounds, so an open-ended range covers
            // every row.
            DateTime minValueDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime maxValueDateTime = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                { minValueDateTime = dt.Value; }
            }
            listParams.Add(new System.Data.SqlClient.SqlParameter("@beginDate", minValueDateTime));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();

                if (dt.HasValue)
                {
                    // An end date of today or later with a cut-off time supplied ends the range at
                    // that time. Otherwise the range ends at 23:59:59 of the end date, including a
                    // future end date when no time is given.
                    if (DateTime.Compare(dt.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)//包含今日
                    {
                        maxValueDateTime = time.Value;
                    }
                    else //不包含今日
                    {
                        maxValueDateTime = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            listParams.Add(new System.Data.SqlClient.SqlParameter("@endDate", maxValueDateTime));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns branch_no into a prefix match, so "01" matches "0101" and
                // "0102".
                listParams.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            return listParams;
        }

    }
}
