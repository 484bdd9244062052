/*
 * Builds the branch sales analysis query. For each four-character branch it totals quantity, sales
 * amount, cost and profit from the daily item summary over the date range, adds the profit rate
 * and the approved 'AO' cash entries as branch cost, and derives net margin as profit plus that
 * cost. GetSqlString fills two placeholders: one filters summary rows by branch prefix and by the
 * operator's brand or class data rights, the other is the outer WHERE with branch, area and
 * permission filters. GetParams passes the dates as formatted strings and adds @branch_no and
 * @branch_area only when the matching filters are added.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 门店销售分析表服务
    /// </summary>
    public class RptBranchSaleReportAppService : BaseReportAppService<RptBranchSaleReportDTO>
    {
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Subquery b keeps only summary rows with some nonzero quantity or amount. profit_rate
            // is profit divided by amount and is 0 when the amount is 0, so a profit of 300 on
            // 1200 gives 0.25. branch_cost sums sheet_amount times inout_flag, so the flag's sign
            // decides whether an entry raises or lowers net margin.
            string sql = @"select a.branch_no ,
                        a.branch_name ,
                        isnull(b.so_qty,0) as so_qty,
                        isnull(b.so_amt,0)  as so_amt,
                        isnull(b.avg_cost_amt,0)  as avg_cost_amt,
                        isnull(b.avg_profit_amt,0)  as avg_profit_amt,
                        isnull(CASE b.so_amt WHEN 0 THEN 0 ELSE b.avg_profit_amt / b.so_amt END,0) as profit_rate,
                        isnull(c.branch_cost,0.00)  as branch_cost,
                        netmargin_amt = isnull(b.avg_profit_amt,0) + isnull(c.branch_cost,0.00)
                        from t_bd_branch_info a  
                        left join	(SELECT sum(t_da_jxc_daysum.so_qty + pos_qty - pos_ret_qty + pos_send_qty) as so_qty,
                                        sum(t_da_jxc_daysum.so_amt + pos_amt - pos_ret_amt ) as so_amt,
                                        sum(t_da_jxc_daysum.avg_cost_amt) as avg_cost_amt,   
                                        sum(t_da_jxc_daysum.avg_profit_amt) as avg_profit_amt,   
			                            t_da_jxc_daysum.branch_no 
			                                    FROM t_da_jxc_daysum,
			                            t_bd_item_info
                                    where ( t_da_jxc_daysum.item_no = t_bd_item_info.item_no) AND
                                        ( convert(varchar(10),@endDate) >= convert(datetime,t_da_jxc_daysum.oper_date) )  AND 
                                        ( convert(varchar(10),@beginDate  ) <= convert(datetime,t_da_jxc_daysum.oper_date) ) {0} 
                                    and (isnull(t_da_jxc_daysum.pos_qty,0) <> 0  or isnull(t_da_jxc_daysum.so_amt,0)<>0 or isnull(t_da_jxc_daysum.pos_amt,0)<>0 or isnull(t_da_jxc_daysum.pos_ret_qty,0)<>0 or isnull(t_da_jxc_daysum.so_qty,0)<>0 or isnull(t_da_jxc_daysum.pos_send_qty,0) <> 0)
                                    GROUP BY t_da_jxc_daysum.branch_no) b on b.branch_no = a.branch_no 
                        left join (select branch_no, sum(isnull(sheet_amount,0.00)*inout_flag) as branch_cost
                                    from t_fm_cash_master
                                    where approve_flag='1' 
                                    and trans_no='AO'
                                    and ( convert(varchar(10),@endDate) >=  convert(varchar(10),pay_date,121) )  AND 
                                         ( convert(varchar(10),@beginDate ) <=  convert(varchar(10),pay_date,121))
                                    group by branch_no) c on a.branch_no = c.branch_no
                        {1}";

            // sb fills {0} inside subquery b and may only refer to summary and item columns; sb2
            // fills {1}, the outer WHERE.
            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_da_jxc_daysum.branch_no like @branch_no ");
            }

            /*  取得控制价格的数据权限类型  */
            DataRightType GrantType;
            string GrantCode;

            bool Use = UsePriceDataAuthorization();
            bool getDataRights = CheckDataGrant(currentOperId, out GrantType, out GrantCode);

            // Data rights apply only when price data authorization is on. If it is on and no grant
            // is found, " AND 1=2" empties subquery b, and because b is left-joined the branches
            // are still listed with zero figures rather than dropped.
            if (Use)
            {
                if (getDataRights)
                {
                    if (GrantType == DataRightType.QH)
                    {
                        // Under QH rights, setting brand_one_level_6bit "1" matches item_brand
                        // exactly against GrantCode. Any other value, including the default "0",
                        // matches its first two or first one characters, so a granted code "12"
                        // admits brand "1234".
                        string setval = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                        if (setval == "1")
                        {
                            sb.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", GrantCode);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", GrantCode);
                        }
                    }
                    else
                        if (GrantType == DataRightType.LB)
                    {
                        // LB rights filter item_clsno the same way by its first two or first one
                        // characters; any other grant type adds no item filter.
                        sb.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", GrantCode);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }

            StringBuilder sb2 = new StringBuilder();
            // sb2 always starts the outer WHERE, so {1} is never empty and the rows are limited to
            // four-character branch numbers.
            sb2.Append(" where len(a.branch_no) = 4");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb2.Append(" AND a.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // isnull turns a null branch_clsno into '', which cannot match the non-empty
                // prefix pattern, so unclassified branches drop out whenever an area filter is
                // given.
                sb2.Append(" AND isnull(a.branch_clsno, '') like @branch_area ");
            }
            //判断权限
            string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Scoping follows the staff-efficiency report, except that the plain-branch and area
            // cases compare a.branch_no itself, not its first four characters. " AND 1=2" here
            // removes every row.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb2.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") )");
                        }
                        else
                        { sb2.AppendFormat(" AND a.branch_no={0}", branchNos); }
                    }
                    else
                    {
                        sb2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {   //大区
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        sb2.AppendFormat(" AND a.branch_no IN({0})", branchNos);
                        //不是贸易公司
                        sb2.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    { sb2.Append(" AND 1=2"); }
                }
                else if (currentBranchNo == "0000")
                {
                    //用户门店为总部且没有权限 不为大区用户
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        sb2.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    { sb2.Append(" AND 1=2"); }
                }
            }
            string cdString = sb.Length > 0 ? sb.ToString() : "";
            string cdString2 = sb2.Length > 0 ? sb2.ToString() : "";

            string sqlString = string.Format(sql, cdString, cdString2);
            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            // The totals row only sums columns; profit_rate gets no total.
            return "SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(branch_cost) AS branch_cost,SUM(netmargin_amt) AS netmargin_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> listParams = new List<System.Data.SqlClient.SqlParameter>();

            DateTime minValueDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime maxValueDateTime = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                { minValueDateTime = dt.Value; }
            }
            // Dates are sent as "yyyy-MM-dd HH:mm:ss" strings. The SQL's convert(varchar(10), ...)
            // keeps only their first ten characters, so only the date part of each bound, not any
            // cut-off time chosen below, reaches the comparisons.
            listParams.Add(new System.Data.SqlClient.SqlParameter("@beginDate", minValueDateTime.ToString("yyyy-MM-dd HH:mm:ss")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();

                if (dt.HasValue)
                {
                    // An end date of today or later with a cut-off time ends at that time;
                    // otherwise the range ends at 23:59:59 of the end date.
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
            listParams.Add(new System.Data.SqlClient.SqlParameter("@endDate", maxValueDateTime.ToString("yyyy-MM-dd HH:mm:ss")));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Like @branch_no, @branch_area gets a trailing % for prefix matching and is added
                // under the same condition as its SQL fragment, so the two checks must stay in
                // step.
                listParams.Add(new System.Data.SqlClient.SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return listParams;
        }
    }
}
