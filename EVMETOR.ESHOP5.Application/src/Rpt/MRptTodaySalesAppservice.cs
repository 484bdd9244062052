/*
 * Builds and parameterises the same-day sales report: one row per open branch of trade type 0, 3
 * or 8. Each row is joined to per-branch sums of sales quantity and amount, profit, profit rate,
 * four top-up kinds and the branch's share of total sales. Every subquery groups by the first four
 * characters of branch_no. GetSqlString fills {0} with the branch scope on the branch table, and
 * {1} and {2} with item data rights on the subqueries that join items. GetParams supplies a
 * one-day date window plus optional branch and area filters, which the SQL skips when they are
 * NULL.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 当日销售
    /// 注意： 当日销售不反映正确的销售金额，等 1:10左右出报表后正确
    /// </summary>
    public class MRptTodaySalesAppservice : BasePhoneReportAppService<MRptTodaySalesDTO>
    {
        #region 当日销售
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            string sql = "";
            StringBuilder where = new StringBuilder();
            StringBuilder where1 = new StringBuilder();
            sql = @"
select a.branch_no,a.branch_name,isnull(sale.sale_qty,0.00) as sale_qty,";
            GlobalVar authGV = GlobalContext.Gvar;
            // Visibility is read from the session GlobalVar, not from currentOperId. A hidden
            // figure is still emitted, as a literal 0.00 under the same alias, so the column set
            // never changes.
            if (!authGV.OperId.Trim().Equals("1001"))                        //总管理员登录,默认不授权
            {
                // PriceRight is read by position: the second character controls profit and the
                // third controls sale amount. It must be at least three characters long or
                // Substring throws.
                if (authGV.PriceRight.Substring(1, 1) == "0")                  //成本毛利权限   0不可见  1可见
                {
                    sql += @"0.00 as profit_amt,";
                }
                else
                {
                    sql += @"isnull(profit.profit_amt,0.00) as profit_amt,";
                }
                if (authGV.PriceRight.Substring(2, 1) == "0")                  //销售价格权限   0不可见  1可见
                {
                    sql += @"0.00 as sale_amt,";
                }
                else
                {
                    sql += @"isnull(sale.sale_amt,0.00) as sale_amt,";
                }
                // Profit rate needs both rights, so it is hidden when either one is '0'.
                if (authGV.PriceRight.Substring(2, 1) == "0" || authGV.PriceRight.Substring(1, 1) == "0")                   //销售价格权限 + 成本毛利权限   0不可见  1可见
                {
                    sql += @"0.00 as profit_rate,";
                }
                else
                {
                    sql += @"isnull(profit_rate.profit_rate,0.00) as profit_rate,";
                }

            }
            else
            {
                sql += @"isnull(profit.profit_amt,0.00) as profit_amt,isnull(profit_rate.profit_rate,0.00) as profit_rate,isnull(sale.sale_amt,0.00) as sale_amt,";
            }


            // An so_data value of '1' adds the so_qty and so_amt columns to quantity, amount,
            // profit and rate. Any other value counts POS figures only.
            bool flagSo = conditions.ContainsKey("so_data") && conditions["so_data"].ToString() == "1" ? true : false;
            // sale_sumamt is this branch's sale amount over the single-row sale1 total, rounded to
            // two places, and 0 when the total is 0. For example, 250 over 1000 gives 0.25. It
            // uses the real amount even when the sale_amt column is hidden.
            sql += @"
isnull(cz.amt,0.00) czcz_amt,isnull(charge.amt,0.00) xmcz_amt,isnull(qb.amt,0.00) qb_amt,isnull(jc.amt,0.00) jc_amt,
case  isnull(sale1.sale_sumamt,0)  when 0 then 0 else ROUND(isnull(sale.sale_amt,0.00)/ isnull(sale1.sale_sumamt,0.00),2) end  as sale_sumamt
from t_bd_branch_info a  with(nolock) 
left join 
(
--销售数量销售额
select left(branch_no,4) as branch_no, 
";
            if (flagSo)
            {
                // Net quantity adds pos_send_qty and subtracts returns. Net amount has no send
                // term.
                sql += @"sum(isnull(a.so_qty,0) + isnull(a.pos_qty,0) - isnull(a.pos_ret_qty,0) + isnull(a.pos_send_qty,0)) as sale_qty,
sum(isnull(a.so_amt,0) + isnull(a.pos_amt,0) - isnull(a.pos_ret_amt,0)) as sale_amt
";
            }
            else
            {
                sql += @"sum(isnull(a.pos_qty,0) - isnull(a.pos_ret_qty,0) + isnull(a.pos_send_qty,0)) as sale_qty,
sum(isnull(a.pos_amt,0) - isnull(a.pos_ret_amt,0)) as sale_amt
";
            }
            // Dates form a half-open range: oper_date from @begin_date up to, but not including,
            // @end_date. {1} adds item rights through alias i.
            sql += @"from t_da_jxc_daysum a   with(nolock) 
left join t_bd_item_info i on a.item_no=i.item_no
where (@begin_date is null or oper_date>=@begin_date) and (@end_date is null or oper_date<@end_date)
and (@branch_no is null or branch_no like @branch_no) {1}
group by left(branch_no,4)
) sale on a.branch_no=sale.branch_no
left join
(
-- 毛利
select left(branch_no,4) as branch_no,
";
            if (flagSo)
            {
                // Profit is net amount minus net quantity times cost_price. For example, amount
                // 100, quantity 10 and cost 7 give 30.
                sql += @"sum(isnull(so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) - (isnull(so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)) * isnull(cost_price,0)) as profit_amt";
            }
            else
            {
                sql += @"sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0) - (isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)) * isnull(cost_price,0)) as profit_amt";
            }
            sql += @"
from t_da_jxc_daysum with(nolock)
left join t_bd_item_info i on t_da_jxc_daysum.item_no=i.item_no
where (@begin_date is null or oper_date>=@begin_date) and (@end_date is null or oper_date<@end_date)
and (@branch_no is null or branch_no like @branch_no) {2}
group by left(branch_no,4)
) profit on a.branch_no=profit.branch_no
left join 
(
--毛利率
select left(branch_no,4) as branch_no,
";
            if (flagSo)
            {
                // Profit rate divides that profit by net amount and rounds to two places, giving 0
                // when the amount is 0. For example, 30 over 100 gives 0.3.
                sql += @"case sum(isnull(so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)) when 0 then 0 else ROUND(sum(isnull(so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) - (isnull(so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)) * isnull(cost_price,0))/sum(isnull(so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),2) end as profit_rate";
            }
            else
            {
                sql += @"case sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0)) when 0 then 0 else ROUND(sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0) - (isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)) * isnull(cost_price,0))/sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0)),2) end as profit_rate";
            }
            // The top-up subqueries carry no item, so they take no rights clause. Stored value
            // counts rows with oper_type '4' and db_flag 1. Count-card top-ups need approve_flag
            // '1'. Coupon bags multiply price by the number sold.
            sql += @"
from t_da_jxc_daysum with(nolock)
left join t_bd_item_info i on t_da_jxc_daysum.item_no=i.item_no
where (@begin_date is null or oper_date>=@begin_date) and (@end_date is null or oper_date<@end_date)
and (@branch_no is null or branch_no like @branch_no) {2}
group by left(branch_no,4)
) profit_rate on a.branch_no=profit_rate.branch_no

left join 
(
--储值充值
select left(branch_no,4) as  branch_no, 
--sum(case db_flag when 1 then isnull(consum_amt,0) when -1 then -isnull(consum_amt,0) else 0 end) as amt 
sum(isnull(consum_amt,0)) as amt
from t_rm_vip_savelist with(nolock) 
where (@begin_date is null or ope_date>=@begin_date) and (@end_date is null or ope_date<@end_date)  
and (@branch_no is null or branch_no like @branch_no) AND oper_type='4'  and db_flag=1
group by left(branch_no,4)
) cz on a.branch_no=cz.branch_no
left join 
(
--项目充值
select left(branch_no,4) as  branch_no,sum(isnull(sheet_amt,0)) as amt 
from t_rm_tend_vip_conver_master with(nolock) 
where (@begin_date is null or oper_date>=@begin_date) and (@end_date is null or oper_date<@end_date) 
and (@branch_no is null or branch_no like @branch_no)
group by left(branch_no,4)
) charge on a.branch_no=charge.branch_no
left join 
(
--券包
select left(branch_no,4) as  branch_no,sum(isnull(certbags_price,0)*isnull(sale_num,0)) as amt 
from t_vip_certbags_flow  with(nolock) 
where (@begin_date is null or oper_date>=@begin_date) and (@end_date is null or oper_date<@end_date) 
and (@branch_no is null or branch_no like @branch_no)
group by left(branch_no,4)
) qb on a.branch_no=qb.branch_no
left join
(
--计次充值
select left(branch_no,4) as  branch_no,sum(isnull(ret_amt,0)) as amt 
from t_rm_vip_stored  with(nolock) 
where (@begin_date is null or oper_date>=@begin_date) and (@end_date is null or oper_date<@end_date) and approve_flag='1' 
and (@branch_no is null or branch_no like @branch_no)
group by left(branch_no,4)
)  jc on a.branch_no=jc.branch_no

left join 
(
--当日总销售额
select sum(isnull( sale_qty,0)) as sale_qty,sum(isnull(sale_amt,0)) as sale_sumamt 
from t_rm_daysum   with(nolock) 
left join t_bd_item_info i on t_rm_daysum.item_no=i.item_no
where (@begin_date is null or oper_date>=@begin_date) and (@end_date is null or oper_date<@end_date)
and (@branch_no is null or branch_no like @branch_no) {1}

) sale1 on 1=1
where a.trade_type in ('0','3','8') and (@branch_no is null or a.branch_no like @branch_no)  AND ISNULL(a.IsClose,0)=0 and (@branch_area is null or a.branch_clsno=@branch_area) {0}";

            // This scope has no super-grant bypass; only GlobalVar.AdminId skips it. Clauses test
            // the first four characters of a.branch_no.
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            //分店管理员
            if (currentOperId != GlobalVar.AdminId)
            {
                //有门店，判断具体管理员类型
                if (currentBranchNo != GlobalVar.HeadBranchId)
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // A heading branch sees the branches it heads, plus itself when its
                        // trade_type is '1'. Any other branch sees its own prefix, and an empty
                        // grant sees nothing.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            where.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                        }
                        else
                        {
                            where.Append(" AND left(a.branch_no,4)=" + branchNo);
                        }
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
                //区域管理员
                else if (currentBranchNo == GlobalVar.HeadBranchId && isAreaLogin != false)
                {
                    // An area login is limited to the granted IN list, minus branches with
                    // trade_type '1'.
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        where.Append(" AND left(a.branch_no,4) IN(" + branchNo + ")");
                        where.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
                //总管理员
                else if (currentBranchNo == GlobalVar.HeadBranchId)
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        where.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
            }
            // 商品 - 品牌 -数据权限
            DataRightType rightType;
            string rightParm;
            bool enabled = UsePriceDataAuthorization();
            // The grant is looked up even when price data authorization is off, but its results
            // are used only when it is enabled.
            bool bHasData = CheckDataGrant(currentOperId, out rightType, out rightParm);
            if (enabled)
            {
                if (bHasData)
                {

                    // Rights are added to where1 against alias i. The item table is left-joined,
                    // so sales rows with no item record have NULL brand and class and drop out
                    // once a clause is added.
                    if (rightType == DataRightType.品牌)
                    {
                        string strItembrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // A brand_one_level_6bit value of '1' makes brands match exactly.
                        // Otherwise the first two or first one characters must appear in
                        // rightParm.
                        if (strItembrand == "1")
                        {
                            where1.AppendFormat(" AND (i.item_brand IN({0})) ", rightParm);
                        }
                        else
                        {
                            where1.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", rightParm);
                        }
                    }
                    else if (rightType == DataRightType.类型)
                    {
                        where1.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", rightParm);
                    }
                }
                else
                {
                    // When rights are enabled but no grant exists, the sales and profit subqueries
                    // return nothing and ISNULL turns those columns into 0. Branch rows and
                    // top-ups still show.
                    where1.Append(" AND 1=2");
                }
            }

            // where1 is passed twice because {1} sits in the sale and total subqueries and {2} in
            // the profit ones.
            string sql_new = string.Format(sql, where.ToString(), where1.ToString(), where1.ToString());
            return sql_new;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // The window defaults to today by the server clock.
            DateTime? BeginDate = DateTime.Now;
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                // A supplied date is used only when todaysale_show_timesearch is '0'. If the token
                // converts to null, BeginDate.Value throws.
                if (_sysSetSrv.GetSystemValByVarId("todaysale_show_timesearch", "0") == "0")//查本日 昨日 本月 上月
                {
                    BeginDate = conditions["date"].ToObject<DateTime?>();
                }
            }
            // Both bounds are sent as yyyy-MM-dd varchar(10) and are never NULL. The end bound is
            // the next day, giving a one-day window.
            sqlParams.Add(new SqlParameter("@begin_date", BeginDate.Value.ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            sqlParams.Add(new SqlParameter("@end_date", BeginDate.Value.AddDays(1).ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes the filter a prefix LIKE, so '01' matches every branch number
                // that starts with it.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                // DBNull makes every '@branch_no is null' test true, which turns the branch filter
                // off.
                sqlParams.Add(new SqlParameter("@branch_no", DBNull.Value) { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // The area is matched exactly against branch_clsno, on the branch table only.
                sqlParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                sqlParams.Add(new SqlParameter("@branch_area", DBNull.Value) { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            return sqlParams;
        }
        #endregion

        protected override string GetDefaultSort()
        {
            // The highest sale amount comes first. When the sale amount is hidden, every row ties
            // at 0.00.
            string defaultSort = "sale_amt desc";
            return defaultSort;
        }
    }

}
