/*
 * Builds the SQL and parameters for a per-item sales summary taken from the daily summary table.
 * It covers a date range and only items whose build_date falls within a recent number of days.
 * GetSqlString fills {0} with optional filters and permission rules inside the inner WHERE, and
 * fills {1} with the current branch number for the sale price lookup. GetParams binds @beginDate,
 * @endDate, @create_day and a LIKE pattern for each optional filter, using the same presence
 * checks as GetSqlString, so the two must change together. GetSumSqlString totals the outer
 * query's aliases.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 新商品销售汇总报表
    /// </summary>
    public partial class RptNewItemSaleSummaryAppService : BaseReportAppService<RptNewItemSaleSummaryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // oper_date and build_date are turned into yyyy-mm-dd text before comparison. The
            // end-of-day endDate from GetParams keeps the last day inside the range. With
            // @create_day 30, items built on or after the date 30 days before today qualify.
            StringBuilder sql = new StringBuilder();
            // Quantity is so_qty+pos_qty−pos_ret_qty+pos_send_qty, and amount is
            // so_amt+pos_amt−pos_ret_amt. Cost is quantity × cost_price per row. E.g. quantity 10,
            // amount 50 and cost_price 3 give cost 30, profit 20, avg_rate 0.4 and avg_sale_price
            // 5; a zero amount or quantity yields 0 instead of a division. The inner WHERE drops
            // rows with no movement, and the outer WHERE drops items whose four totals are all
            // zero.
            sql.Append(@"select * from (
                        SELECT A.item_no,B.item_name,item_picture=max(B.item_picture),dbo.fn_get_sale_price(A.item_no,'{1}') as sale_price,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             sum((isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0))* isnull(A.cost_price,0))  as avg_cost_amt,
                             sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)-(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0))* isnull(A.cost_price,0))  as avg_profit_amt,
                             case when isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)=0 then 0 else isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)-(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0))* isnull(A.cost_price,0)),0)/isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0) end as avg_rate,
                             case when isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)=0 then 0 else isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)/isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0) end as avg_sale_price
                             ,CONVERT(VARCHAR(15), B.build_date, 23) AS build_date  
                        FROM t_da_jxc_daysum A 
	                         left join t_bd_item_info  B on   A.item_no = B.item_no
                             left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {0} and 
                               CONVERT(varchar(10),B.build_date,20)>=CONVERT(varchar(10),dateAdd(day,-@create_day,getdate()),20) and
                               (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0) 
                               GROUP BY A.item_no,B.item_name,B.build_date) AA where  (so_qty<>0 or so_amt<>0 or avg_cost_amt<>0 or avg_profit_amt<>0 )");

            // Fragments start with " AND" because {0} sits between the date-range condition and
            // the build_date condition.
            StringBuilder whereBuilder = new StringBuilder();

            // Each filter is added when its key exists and its trimmed value is non-empty.
            // GetParams runs the same test before binding the parameter, so each pattern used here
            // is bound.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND A.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND B.main_supcust like @sup_no ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND B.item_brand like @item_brand ");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Branch class comes through the left join on the first four characters of the
                // branch number, so a row with no matching branch has NULL here and fails the
                // LIKE.
                whereBuilder.Append(" AND C.branch_clsno like @branch_area ");
            }


            #region 数据权限

            string currentBranchGrant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" skips the branch rules. For every other operator an empty grant ends
            // in 1=2 and no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")       //非总店
                {
                    if (!string.IsNullOrEmpty(currentBranchGrant))
                    {
                        // Comparisons use the first four characters of the branch number, so a
                        // non-header store also sees rows for longer branch numbers sharing its
                        // prefix.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereBuilder.AppendFormat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", currentBranchGrant);
                        }
                        else
                        {
                            whereBuilder.AppendFormat(" AND left(a.branch_no,4)={0}", currentBranchGrant);
                        }
                    }
                    else
                        whereBuilder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)     //总店区域经理
                {
                    if (!string.IsNullOrEmpty(currentBranchGrant))
                    {
                        whereBuilder.AppendFormat(" AND left(a.branch_no,4) IN({0})", currentBranchGrant);
                        whereBuilder.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");

                    }
                    else
                        whereBuilder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")                      //总店其他角色
                {
                    if (!string.IsNullOrEmpty(currentBranchGrant))
                    {
                        // The grant must only be non-empty. Rows are excluded whose prefix is a
                        // branch with a header other than '0000' or with trade_type '1'.
                        whereBuilder.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        whereBuilder.Append(" AND 1=2");
                }
            }

            #endregion

            #region 商品经营权

            DataRightType dtype;
            string dvalue;
            bool noPriceAuthRights = UsePriceDataAuthorization();
            bool canPassRights = CheckDataGrant(currentOperId, out dtype, out dvalue);

            // When UsePriceDataAuthorization is true, a failed CheckDataGrant gives 1=2, Brand and
            // Class rights filter by dvalue, and other right types add nothing.
            if (noPriceAuthRights)
            {
                if (canPassRights)
                {
                    if (dtype == DataRightType.Brand)
                    {
                        //品牌权限分配时只用2位还是真正的6位
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // Setting "1" matches the whole brand code. Otherwise the first two or
                        // first one characters are matched against dvalue.
                        if (brand_one_level_6bit == "1")
                        {
                            whereBuilder.AppendFormat(" AND (B.item_brand IN({0})) ", dvalue);
                        }
                        else
                        {
                            whereBuilder.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", dvalue);
                        }
                    }
                    else if (dtype == DataRightType.Class)
                    {
                        whereBuilder.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", dvalue);
                    }
                }
                else
                {
                    whereBuilder.Append(" AND 1=2");
                }
            }

            #endregion

            // whereBuilder fills {0}. currentBranchNo fills {1}, where it ends up quoted as the
            // second argument of fn_get_sale_price.
            string sqlString = string.Format(sql.ToString(), whereBuilder, currentBranchNo);
            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            // avg_rate is recomputed from the totals rather than summed. E.g. profits of 20 on 50
            // and 10 on 50 give 30/100 = 0.3, and a zero total amount gives 0.
            string sumSql = @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) as avg_rate";
            return sumSql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> dParams = new List<SqlParameter>();
            // Missing dates fall back to extreme early and late values, so an absent bound does
            // not narrow the range.
            DateTime beginDate = new DateTime(1900, 01, 01, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 01, 01, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    beginDate = dt.Value;
                }
            }
            dParams.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    // An end date of today or later, with a time supplied, is replaced by that
                    // time, so the range stops at that moment. Any other end date D becomes D
                    // 23:59:59.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            dParams.Add(new SqlParameter("@endDate", endDate));

            int Day;
            // Day is parsed as a whole number of days; without it, items built in the last 30 days
            // are used.
            if (conditions.ContainsKey("Day") && !string.IsNullOrEmpty(conditions["Day"].ToObject<string>().Trim()))
            {
                Day = int.Parse(conditions["Day"].ToObject<string>());
                dParams.Add(new SqlParameter("@create_day", Day));
            }
            else
            {
                dParams.Add(new SqlParameter("@create_day", 30));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each pattern gets a trailing %, so a value such as 01 matches every code
                // beginning with 01.
                dParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                dParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                dParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                dParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                dParams.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }

            return dParams;
        }
    }
}
