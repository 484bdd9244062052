/*
 * Builds a one-row total of today's retail sales, profit and four kinds of member top-up or
 * package sales, summed over open branches with trade_type '0', '3' or '8'. GetParams binds
 * @begin_date, @end_date, @branch_no and @branch_area on every call, because the SQL from
 * GetSqlString names all four and tests each with "is null". GetSqlString fills two slots: {0}
 * takes the branch-grant filter on a.branch_no, and {1} takes the data-right filter on the item
 * alias i inside the sales subquery. Each subquery groups by the first 4 characters of branch_no
 * and is left-joined to the branch row, so a branch with no activity adds 0.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Collections.Generic;

using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class MChartTodaySalesAppService : BasePhoneReportAppService<MChartTodaySalesDTO>
    {
        #region 数据查询sql

        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Both dates are bound as yyyy-MM-dd strings. The end date is now plus 1 day minus 1
            // second. For example, 10:00 on 2024-03-05 gives "2024-03-06"; only at exactly
            // midnight does it give the same day.
            DateTime? now = System.DateTime.Now;
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@begin_date", now.Value.ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            // The SQL keeps oper_date strictly below this end date and at or above the begin date,
            // so together they cover the one calendar day.
            parms.Add(new SqlParameter("@end_date", now.Value.AddDays(1).AddSeconds(-1).ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The typed value plus its % is capped at 6 characters, so "0101" becomes "0101%"
                // and matches any branch_no starting with 0101. At most 5 typed characters
                // survive.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                // DBNull is bound so that @branch_no always exists for the SQL even when no branch
                // is chosen.
                parms.Add(new SqlParameter("@branch_no",   DBNull.Value) { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Compared for equality with a.branch_clsno, with no wildcard added.
                parms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            else {
                // Likewise, @branch_area is always bound, as DBNull when empty.
                parms.Add(new SqlParameter("@branch_area", DBNull.Value) { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            return parms;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        /// <summary>
        /// 今日零售金额、毛利与储值充值、项目充值、券包、计次充值合计（同手机今日销售报表，各门店相加）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Sales amount is pos_amt minus pos_ret_amt. Profit subtracts net quantity times cost,
            // where net quantity is pos_qty minus pos_ret_qty plus pos_send_qty. For example, with
            // amounts 100 and 10, quantities 5, 1 and 1, and cost 12, the amount is 90 and the
            // profit is 90 - 5*12 = 30.
            string sql = @"SELECT SUM(isnull(sale.amt,0)) AS sale_amt, SUM(isnull(sale.profit,0)) AS profit_amt, SUM(isnull(cz.amt,0)) AS czcz_amt,
        SUM(isnull(charge.amt,0)) AS xmcz_amt, SUM(isnull(qb.amt,0)) AS qb_amt, SUM(isnull(jc.amt,0)) AS jc_amt
FROM    t_bd_branch_info a with(nolock)
        left join (select left(A.branch_no,4) as branch_no, sum(isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)) as amt,
                sum(isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0) - (isnull(A.pos_qty,0) - isnull(A.pos_ret_qty,0) + isnull(A.pos_send_qty,0)) * isnull(A.cost_price,0)) as profit
            from t_da_jxc_daysum A with(nolock) left join t_bd_item_info i on A.item_no = i.item_no
            where (@begin_date is null or A.oper_date>=@begin_date) and (@end_date is null or A.oper_date<@end_date) and (@branch_no is null or A.branch_no like @branch_no) {1}
            group by left(A.branch_no,4)) sale on a.branch_no=sale.branch_no
        left join (select left(branch_no,4) as branch_no, sum(isnull(consum_amt,0)) as amt from t_rm_vip_savelist with(nolock)
            where (@begin_date is null or ope_date>=@begin_date) and (@end_date is null or ope_date<@end_date) and (@branch_no is null or branch_no like @branch_no) AND oper_type='4' and db_flag=1
            group by left(branch_no,4)) cz on a.branch_no=cz.branch_no
        left join (select left(branch_no,4) as branch_no, sum(isnull(sheet_amt,0)) as amt from t_rm_tend_vip_conver_master with(nolock)
            where (@begin_date is null or oper_date>=@begin_date) and (@end_date is null or oper_date<@end_date) and (@branch_no is null or branch_no like @branch_no)
            group by left(branch_no,4)) charge on a.branch_no=charge.branch_no
        left join (select left(branch_no,4) as branch_no, sum(isnull(certbags_price,0)*isnull(sale_num,0)) as amt from t_vip_certbags_flow with(nolock)
            where (@begin_date is null or oper_date>=@begin_date) and (@end_date is null or oper_date<@end_date) and (@branch_no is null or branch_no like @branch_no)
            group by left(branch_no,4)) qb on a.branch_no=qb.branch_no
        left join (select left(branch_no,4) as branch_no, sum(isnull(ret_amt,0)) as amt from t_rm_vip_stored with(nolock)
            where (@begin_date is null or oper_date>=@begin_date) and (@end_date is null or oper_date<@end_date) and (@branch_no is null or branch_no like @branch_no) and approve_flag='1'
            group by left(branch_no,4)) jc on a.branch_no=jc.branch_no
WHERE   a.trade_type in ('0','3','8') and (@branch_no is null or a.branch_no like @branch_no) AND ISNULL(a.IsClose,0)=0
        and (@branch_area is null or a.branch_clsno=@branch_area) {0}";
            StringBuilder sb = new StringBuilder();
            // The grant filter is written into sb against column a.branch_no. It is built from the
            // operator, the login branch and the granted branch list, with IsBranchHeader passed
            // as a callback.
            Wsm.WsmReportSql.AppendGrant(sb, currentOperId, currentBranchNo, isAreaLogin, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true), () => IsBranchHeader(currentBranchNo), "a.branch_no");
            StringBuilder item = new StringBuilder();
            DataRightType rightType;
            string rights;
            // rightType and rights are filled from the operator's data grant, and the granted flag
            // is passed on with them.
            bool granted = CheckDataGrant(currentOperId, out rightType, out rights);
            // The data-right filter targets alias i, the item table joined inside the sales
            // subquery, so it narrows only sale_amt and profit_amt. The other four totals are not
            // affected.
            Wsm.WsmReportSql.AppendDataRight(item, UsePriceDataAuthorization(), granted, rightType, rights, _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"), "i");
            // sb fills {0} and item fills {1}. Either may be empty. A literal brace added to the
            // SQL would break string.Format.
            return string.Format(sql, sb.ToString(), item.ToString());
        }

        protected override string GetDefaultSort()
        {
            // An empty string means no default sort; the query returns a single aggregate row.
            return String.Empty;
        }
        #endregion
    }


}
