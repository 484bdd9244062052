/*
 * Builds a per-customer, per-top-level-item-class sales summary over approved SO and RI sheets,
 * and hands the report base class four pieces: the main query, a totals select list, a default
 * sort column and the SQL parameters. GetSqlString appends filters to a WHERE clause in a fixed
 * order: fixed filters, optional user filters, branch access limits, brand or class data grants,
 * then the closing GROUP BY. GetParams reads the same condition keys with the same non-blank tests
 * and supplies the matching @ values. The two methods must stay in step, because a placeholder
 * with no parameter makes the command fail.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 厂商客户销售综合查询统计(类别汇总)
    /// </summary>
    public partial class RptCustSaleQueryCusBigClsAppService : BaseReportAppService<RptCustSaleQueryCusClsDTO>
    {
        
        /// <summary>
        /// Returns the complete report SQL by filling the {0} slot of the base query with a WHERE
        /// clause built from the conditions and the caller's operator, branch and area context.
        /// User-entered values only ever appear as @ placeholders, which GetParams binds. The grant
        /// strings from GetGrantBranch and CheckDataGrant are inserted into the text as they are
        /// returned.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Inner query groups by customer and by the first two characters of the item class
            // code, so each row is one customer within one top-level category. The outer select
            // wraps it as derived table "a", which {0} closes. profit_per is gross profit over
            // net sales amount, rounded to 2 places and returned as varchar; a zero sml_amt yields '0'
            // instead of dividing by zero. For example, avg_amt 250 and sml_amt 1000 give '0.25'.
            // Returns are subtracted in sml_amt, cost_amt and avg_amt but not in sub_amt. Cost
            // uses cost_price, or fn_get_avg_cost when it is null. The quantity is divided by
            // tr1.item_qty only for items found in tr1, and by 1 otherwise. tax_amt is net sales
            // minus the ex-tax amount; one SO line of qty 1, price 113 and tax 0.13 gives
            // sub_amt_tax 100 and tax_amt 13.
            string sql = @" 
select * , 
           case sml_amt when 0 then '0'
            else convert(varchar,Round(convert(float,avg_amt)/convert(float,sml_amt),2)) end 
             as profit_per
           from ( 
                          SELECT	t_bd_supcust_info.supcust_no as sup_no, --客户编码
		                            t_bd_supcust_info.sup_name as sup_name, --客户名称
		                            LEFT(t_bd_item_info.item_clsno,2) AS item_clsno, --类别编码
		                            t_bd_item_cls.item_clsname, --类别名称
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty else 0 end) as real_qty, ---销售数量 
                                    (sum(case t_wm_sheet_master.trans_no when 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)-
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)) as sml_qty, --小计金额
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty else 0 end)*-1 as return_qty, ---退货数量
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ) as sub_amt,  --销售金额
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ) as sml_amt,--小计金额
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )*-1 as return_amt  ,---退货金额
                                    sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail.send_qty,0)) as send_qty,  
		                            sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail.send_qty * valid_price,0)) as send_amt,  
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then (isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) 
                                            when 'RI' then -(isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                                     sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail.sub_amt - isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                                    sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail.real_qty * 
                                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax)
                                    when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail.real_qty * 
                                    t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax) * -1
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price  / (1 + 
                                    t_wm_sheet_detail.tax)
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                                    t_wm_sheet_detail.tax) * -1
                                    else 0 end) as sub_amt_tax ,--不含税售价金额
                                   -- profit_per='0.00%',---毛利率
                                    (sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                                    sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail.real_qty * 
                                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax)
                                    when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail.real_qty * 
                                    t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax) * -1
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price  / (1 + 
                                    t_wm_sheet_detail.tax)
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                                    t_wm_sheet_detail.tax) * -1
                                    else 0 end)) as tax_amt --税额 
                           from t_bd_item_info
                                inner join t_bd_item_brand on t_bd_item_info.item_brand=t_bd_item_brand.item_brand
                                inner join t_wm_sheet_detail on t_bd_item_info.item_no=t_wm_sheet_detail.item_no
                                inner join t_wm_sheet_master on t_wm_sheet_master.sheet_no=t_wm_sheet_detail.sheet_no
                                inner join t_bd_supcust_info on t_wm_sheet_master.supcust_no=t_bd_supcust_info.supcust_no
                                inner join t_bd_item_cls on t_bd_item_cls.item_clsno=LEFT(t_bd_item_info.item_clsno,2) 
                                outer apply (  select top 1 tc.item_qty 
                                            from t_bd_item_info ti 
                                            join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                                            where ti.combine_sta='4' and tc.item_no=t_wm_sheet_detail.item_no
                                            ) as tr1 
            {0}";

            // Each appended piece starts with " AND", so the pieces can be chained in any order
            // behind the "WHERE 1=1" prefix added at the end.
            StringBuilder strWhere = new StringBuilder();
           
            //条件
            strWhere.Append(" AND (t_wm_sheet_master.trans_no='SO' or t_wm_sheet_master.trans_no='RI')");
            // Only sheets whose approve_flag is '1' are counted.
            strWhere.Append(" AND t_wm_sheet_master.approve_flag='1'");
            // Only trading partners flagged 'C' are counted, and this also narrows the join on
            // t_bd_supcust_info.
            strWhere.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");

            //日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Inclusive lower bound; GetParams binds 1900-01-01 if the text does not convert
                // to a date.
                strWhere.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Inclusive upper bound; GetParams widens a plain day to 23:59:59 of that day, or
                // uses the supplied time, so sales on the last day are included.
                strWhere.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
         
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE with a parameter that GetParams ends with "%", so this is a prefix match on
                // the branch code.
                strWhere.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the customer code, since GetParams appends "%".
                strWhere.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the item code, since GetParams appends "%".
                strWhere.Append(" AND t_bd_item_info.item_no like @item_no");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Prefix match on the full brand code of the item.
                strWhere.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Matches the full class code of the item by prefix, so a two-character input
                // selects one top-level category and a longer input narrows within it.
                strWhere.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // The first four characters of the sheet's branch code are compared with branch
                // codes whose class starts with the entered area, so sub-branch codes roll up to
                // their four-character parent.
                strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                // The customer-class subquery repeats the 'C' flag check, so only customer records
                // are taken from the class match.
                strWhere.Append(" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
            }
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips this whole block and gets no branch restriction.
            if (currentOperId != "1001")
            {
                // A non-"0000" branch login is restricted to its own granted branch scope.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A branch header sees its child branches plus the trade_type '1' branch
                        // with the granted code, matched on the four-character branch prefix.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // Any other branch sees only sheets whose four-character branch prefix
                            // equals the granted branch.
                            strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // With no granted branch, "1=2" keeps the query valid but makes it return
                        // no rows.
                        strWhere.Append(" AND 1=2");
                    }
                }
                else
                {
                    // The "0000" check repeats what the outer else already implies, so only
                    // isAreaLogin decides between this case and the next.
                    if (currentBranchNo == "0000" && isAreaLogin == true)
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // Area login limits rows to the granted branch list and then drops
                            // every trade_type '1' branch, even one that appears in that list.
                            strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                            //如果当前用户为MD网络，则添加限制条件，不查询平台及网络内分公司销售记录
                            strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                        {
                            // An area login with no granted branches returns no rows.
                            strWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo == "0000")
                    {
                        // For a plain "0000" login, grantBranch only gates access. The filter does
                        // not use its value; it excludes branches whose header is not '0000' and
                        // trade_type '1' branches.
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                        {
                            // An empty grant again yields an empty result.
                            strWhere.Append(" AND 1=2");
                        }
                    }
                }
            }
            // This initial value is overwritten, since CheckDataGrant assigns both out arguments.
            DataRightType type = DataRightType.TheBrand;
            string authGrant = string.Empty;


            // The grant check runs even when price data authorization is off, but its result only
            // matters when the setting is on.
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            // Returns whether the operator has a brand or class grant, along with the grant kind
            // and the list text that is spliced into IN(...).
            bool checkResult = CheckDataGrant(currentOperId, out type, out authGrant);
            if (usePriceDataAuthorization)
            {
                if (checkResult)
                {
                    if (type == DataRightType.TheBrand)
                    {
                        // A system setting read with "0" as its default, so a missing setting
                        // takes the 2/1-character prefix branch below.
                        var brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With six-character first-level brand codes, the full brand code is
                        // compared with the granted list.
                        if (brandOneLevel6Bit == "1")
                        {    //判断下系统是否使用一级品牌6位编码
                            // authGrant goes into IN(...) unchanged, so it must already be a
                            // comma-separated list of SQL values.
                            strWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", authGrant);
                        }
                        else
                        {
                            // Otherwise the grant may hold one- or two-character brand prefixes.
                            // The item passes if either its first two or first character is
                            // listed; for example, a grant of '12' passes brand '1234'.
                            strWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", authGrant);
                        }
                    }
                    else if (type == DataRightType.TheClass)
                    {
                        // Class grants work the same way on one- and two-character class prefixes.
                        strWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", authGrant);
                    }
                }
                else
                {
                    strWhere.Append(" AND 1=2");
                }
            }
            // Must be appended after every filter. Its ")a" closes the derived table that {0} sits
            // inside, so anything appended later would fall outside the inner query and break the
            // outer select. The grouped columns must match the non-aggregated columns of the inner
            // select.
            strWhere.Append("  group by t_bd_supcust_info.supcust_no,t_bd_supcust_info.sup_name,LEFT(t_bd_item_info.item_clsno,2),t_bd_item_cls.item_clsname )a  ");
            // The "1=1" lets the first filter start with AND. string.Format treats braces in sql
            // as format items, so any literal brace added to the base query has to be doubled.
            string strWheresql = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            //主SQL 
            string strSql = string.Format(sql, strWheresql);
            return strSql;
        }

        /// <summary>
        /// Returns a select list that adds up the per-row columns of the main query for a totals
        /// row, using its aliases. Recomputing profit_per from the summed columns, rather than
        /// combining row ratios, weights it by amount. Rows of 100/400 and 50/100 give 150/500 =
        /// 0.3, not the mean of 0.25 and 0.5.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sml_qty) AS sml_qty,SUM(sml_amt) AS sml_amt,
                     SUM(sub_amt_tax) AS sub_amt_tax,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt, 
                     case SUM(sml_amt) when 0 then '0'
                        else 
                            convert(varchar,Round(convert(float,SUM(avg_amt))/convert(float,SUM(sml_amt)),2)) end
                     as profit_per ";

        }

        /// <summary>
        /// Sorts by the customer-code alias of the outer select.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sup_no";
        } //排序

        /// <summary>
        /// Builds the @ parameters for the placeholders GetSqlString adds. Each one is guarded by
        /// the same key and non-blank test, so a parameter exists exactly when its placeholder
        /// does. The time argument is only used for the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parames = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))//日期范围
            {
                // The 1900-01-01 default below applies when the token converts to a null date.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime _beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    _beginDate = beginDate.Value;
                }
                parames.Add(new SqlParameter("@beginDate", _beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))//日期范围
            {
                // The 9999-01-01 default applies only when the token converts to null.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime _endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with a time supplied, is capped at that
                    // moment. Any other end date becomes 23:59:59 of that day, so an earlier day d
                    // covers sheets up to d 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        _endDate = time.Value;
                    }
                    else
                    {
                        _endDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parames.Add(new SqlParameter("@endDate", _endDate));
            }
         
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//门店条件
            {
                // Trimmed input plus "%" gives the prefix match used in GetSqlString; for example,
                // "01" matches "01" and "0102". A "%" or "_" typed by the user still acts as a
                // LIKE wildcard.
                parames.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() +"%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))//客户条件
            {
                // Same prefix rule for the customer code.
                parames.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))//商品条件
            {
                // Same prefix rule for the item code.
                parames.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))//品牌条件
            {
                // Same prefix rule for the brand code.
                parames.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Class prefix; "01" selects every class code beginning with 01.
                parames.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //营业部
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Matches branch class codes by prefix inside the branch_area subquery.
                parames.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() +"%"));
            }
            //客户类别
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                // Matches customer class codes by prefix inside the supcust_clsno subquery.
                parames.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() +"%"));
            }
            // Conditions left out or blank add no parameter, which matches their absent
            // placeholders in the SQL.
            return parames;
        }

    }

}
