/*
 * Builds the T-SQL for a wholesale report that ranks customers by net quantity. GetSqlString
 * groups approved sale ('SO') and return ('RI') sheet lines per customer into quantity, amount,
 * tax, cost and profit figures, then wraps them in an outer select that adds a profit ratio. The
 * filter text is assembled in one StringBuilder from the request conditions, the operator's branch
 * scope and optional brand or class data rights. The other overrides supply a totals select list,
 * a default ordering and export hooks that turn profit_per into percent text.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptWholesaleRankingByNumAppService : BaseReportAppService<RptWholesaleRankingByNumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The outer query divides profit by net sales, for example avg_amt 25 over sml_amt 200
            // gives '0.13'. Zero sales yields '0' so nothing divides by zero. Returns are signed
            // negative, and cost uses (real_qty + send_qty) / item_qty, where item_qty is 1 for
            // items that are not split components. For example, 10 units with item_qty 5 cost as
            // 2.
            string sql = @" 
select * , 
           case sml_amt when 0 then '0'
            else convert(varchar,Round(convert(float,avg_amt)/convert(float,sml_amt),2)) end 
             as profit_per
  from ( 
              SELECT c.supcust_no,  --客户编码  
                     a.sup_name,  --客户名称
                     sum(case c.trans_no when 'SO' then b.real_qty else 0 end) as real_qty,  --销售数量  
                     sum(case c.trans_no when 'RI' then b.real_qty else 0 end)*-1 as return_qty,  --退货数量 
                     sum(case c.trans_no when 'SO' then b.real_qty * valid_price else 0 end ) as sub_amt,  --销售金额 
                     sum(case c.trans_no when 'RI' then b.real_qty * valid_price else 0 end )*-1 as return_amt  ,--退货金额
                     sum((case c.trans_no when 'RI' then -1 else 1 end)* isnull(b.send_qty,0)) as send_qty,  
	                 sum((case c.trans_no when 'RI' then -1 else 1 end)* isnull(b.send_qty * valid_price,0)) as send_amt,  
                     sum(case c.trans_no when 'SO' then (isnull((b.cost_price),0) *((b.real_qty + isnull(b.send_qty,0))/isnull(tr1.item_qty,1))) when 'RI' then -(isnull((b.cost_price),0) *((b.real_qty + isnull(b.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                     sum((case c.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (b.sub_amt - isnull((b.cost_price),0) *((b.real_qty + isnull(b.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                     --profit_per='0.00%',---毛利率
	                 sum(case when c.trans_no ='SO' then b.real_qty * b.valid_price / (1 + b.tax)
					 when c.trans_no ='RI' then b.real_qty * b.valid_price / (1 + b.tax) * -1
						  else 0 end) as sub_amt_tax,   
                     sum(case c.trans_no when 'SO' then (b.real_qty + isnull(b.send_qty,0)) else -(b.real_qty + isnull(b.send_qty,0)) end) as sub_qty,  
                     sum(case c.trans_no when 'SO' then b.real_qty else -b.real_qty end * b.valid_price) as sml_amt ,--小计金额
                     (sum(case c.trans_no when 'SO' then b.real_qty else -b.real_qty end * b.valid_price) - 
                     sum(case when c.trans_no ='SO' then b.real_qty * b.valid_price / (1 + b.tax)
						when c.trans_no ='RI' then b.real_qty * b.valid_price / (1 + b.tax) * -1
						else 0 end)) as total_tax  
            FROM t_bd_supcust_info a   
                 inner join t_wm_sheet_detail b on 1=1
                 inner join t_wm_sheet_master c on b.sheet_no = c.sheet_no and c.supcust_no = a.supcust_no
	        	 inner join t_bd_item_info	d on b.item_no = d.item_no
                 outer apply ( select top 1 tc.item_qty 
                            from t_bd_item_info ti 
                            join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                            where ti.combine_sta='4' and tc.item_no=b.item_no
                            ) as tr1 
            {0}";
            // Everything appended here is substituted into the single {0} slot after the joins.
            // That includes the grouping and the closing of the derived table, so the order of
            // appends is the order of the final SQL.
            var strWhere = new StringBuilder();
            strWhere.Append(" AND a.supcust_flag = 'C'");
            strWhere.Append(" AND (c.trans_no = 'SO' or c.trans_no = 'RI') ");
            strWhere.Append(@" AND c.approve_flag='1'");
            // Only the parameter name is written into the text. Whenever this condition is
            // non-blank, the executed command needs a value bound as @beginDate.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE is used rather than equality, so any wildcard characters in the supplied
                // value widen the match.
                strWhere.Append(" AND c.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.supcust_no like  @supcust_no");
            }

            // The grant text is fetched once and pasted straight into the SQL. At 92 and 95 it
            // stands as a single value, and at 107 it stands as a list inside IN, so it must
            // already be valid SQL literal text for both uses.
            string innerCondition = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator '1001' skips branch scoping entirely and sees every branch that passes the
            // other filters.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(innerCondition))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strWhere.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + innerCondition + " or (trade_type = '1' and branch_no =" + innerCondition + ") )");
                        } else
                        {
                            strWhere.Append(" AND left(c.branch_no,4)=" + innerCondition);
                        }
                    }
                    else
                    {
                        // An empty grant adds an always-false condition, so the report comes back
                        // empty instead of unscoped.
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if(!string.IsNullOrEmpty(innerCondition))
                    {
                        strWhere.Append(" AND left(c.branch_no,4) IN(" + innerCondition + ")");
                        strWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(innerCondition))
                    {
                        // The grant text is only tested for emptiness here and is not inserted.
                        // The rows are limited by branch_header and trade_type alone.
                        strWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
            }

            //数据权限
            DataRightType dataRightType;
            string dataRights;
            bool isUsePriceDataAuthorization = UsePriceDataAuthorization();
            bool hasdataRight = CheckDataGrant(currentOperId, out dataRightType, out dataRights);
            if (isUsePriceDataAuthorization)
            {
                if (hasdataRight)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // With '1', item_brand must equal one of the granted codes exactly.
                        // Otherwise a 2- or 1-character prefix is enough: brand '0312' passes if
                        // the rights list holds '03' or '0'. dataRights goes inside IN(...) as raw
                        // text, so it must be a comma-separated list of SQL literals.
                        string brand_one = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one == "1")
                        {
                            strWhere.AppendFormat(" AND (d.item_brand IN({0})) ", dataRights);
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND (left(d.item_brand,2) IN({0}) OR  left(d.item_brand,1) IN({0})) ", dataRights);
                        }
                        
                    }
                    else if (dataRightType == DataRightType.Cls)
                    {
                        // Class rights always use prefix matching on item_clsno, in the same way
                        // as the non-'1' brand case.
                        strWhere.AppendFormat(" AND (left(d.item_clsno,2) IN({0}) OR left(d.item_clsno,1) IN({0})) ", dataRights);
                    }
                }
                else
                {
                    strWhere.Append(" AND 1=2");
                }
            }

            // The grouping must be the last append, because it closes the derived table aliased a.
            // Any filter added after this line would fall outside the WHERE.
            strWhere.Append("    group by c.supcust_no,sup_name ) a");

            // strWhere always holds at least the customer-flag filter, so the WHERE form is always
            // chosen. The leading 1=1 lets every fragment start with AND.
            var strWhereSql = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";

            // string.Format fills the single {0} placeholder. Any other brace added to the SQL
            // template would have to be doubled.
            var returnSql = string.Format(sql, strWhereSql);
            return returnSql;
        }

        protected override string GetSumSqlString()
        {
            // The totals row recomputes the ratio from summed profit over summed sales rather than
            // adding the row ratios. For rows 25/200 and 5/100 it gives 30/300 = 0.1, not 0.13 +
            // 0.05.
            return @"SUM(sub_qty) AS sub_qty,SUM(sml_amt) AS sml_amt,SUM(sub_amt_tax) AS sub_amt_tax,SUM(total_tax) AS total_tax,SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt, 
                     case SUM(sml_amt) when 0 then '0'
                        else 
                            convert(varchar,Round(convert(float,SUM(avg_amt))/convert(float,SUM(sml_amt)),2)) end
                     as profit_per ";
        }

        protected override string GetDefaultSort()
        {
            // sub_qty is the net quantity including sent goods, so the largest customers by volume
            // come first.
            return "sub_qty desc";
        }

        protected override void HandleExportDatas(List<RptWholesaleRankingByNumDTO> lst)
        {
            lst.ForEach(p =>
            {
                // profit_per arrives as ratio text such as '0.13'. The "p" format multiplies by
                // 100 and adds the culture's percent sign.
                var per = decimal.Parse(p.profit_per).ToString("p");
                p.profit_per = per;
            });
        }

        protected override void HandleExportSumDatas(RptWholesaleRankingByNumDTO sum)
        {
            // A null total ratio stays null rather than being parsed.
            var per = sum.profit_per == null ? null : decimal.Parse(sum.profit_per).ToString("p");
            sum.profit_per = per;
        }
    }
}
