/*
 * Builds the SQL text and parameter list for a report that ranks items by sales amount over a date
 * range. Daily movement rows are summed per item, and each row gets stock on hand, average sale
 * price, profit rate and names looked up from code tables. GetSqlString builds a template with two
 * placeholders. It then fills them with a query filter and a stock filter. These filters are the
 * user's conditions plus branch and data-right restrictions. GetParams supplies the named
 * parameters. It adds each optional one under the same condition that makes the SQL reference it,
 * so the two methods must be changed together.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptGoodSalesAmtAppService : BaseReportAppService<RptGoodSalesAmtDTO>
    {
        
        /// <summary>
        /// Returns the final SQL text. The template in sb keeps {0} for the WHERE additions and {1}
        /// for the stock subquery. Both are filled in at the end. Every clause appended to filter
        /// or otherfilter starts with " AND", so an empty builder leaves the base query valid.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId
            ,string currentBranchNo,string currentBranchTradeType, bool isAreaLogin,string currentAreaNo)
        {
            #region 基本查询语句
            StringBuilder sb = new StringBuilder();
            string top = string.Empty;
            int topCount;
            // The row limit falls back to 100 when "top" is missing, blank or not an integer. For
            // example, "abc" gives top 100 and " 20 " gives top 20.
            if (conditions.ContainsKey("top") && !string.IsNullOrEmpty(conditions["top"].ToObject<string>().Trim())
                && int.TryParse(conditions["top"].ToObject<string>().Trim(), out topCount))
            {
                top = topCount.ToString();
            }
            else
            {
                top = "100";
            }
            sb.Append("SELECT  top " + top + " ");
            // The template is later passed to string.Format, so any literal brace added to this
            // SQL must be doubled or formatting will throw. sale_qty includes pos_send_qty, but
            // sale_amt has no matching amount. Both ratios return 0 instead of dividing by zero.
            // Example: sale_amt 100 over sale_qty 4 gives avg_saleprice 25, and avg_profitamt 30
            // gives avg_rate 0.3. The last WHERE term drops days with no movement at all.
            sb.Append(@"
			                     t_bd_item_info.item_clsno,item_clsname,item_brand,item_size,unit_no,t_da_jxc_daysum.item_no,item_subno,item_name,main_supcust,left(t_bd_item_info.item_clsno,2) as p_item_clsno,
item_picture=max(t_bd_item_info.item_picture),@branch_no_ser as branch_no,
                                (select top 1 item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno=left(t_bd_item_info.item_clsno,2)) as p_item_clsname,
                                (select sum(isnull(stock_qty,0)) from t_im_branch_stock where t_im_branch_stock.item_no=t_da_jxc_daysum.item_no   {1} ) as stock_qty,
		                        (case sum(so_qty + pos_qty - pos_ret_qty + pos_send_qty) when 0 
		                        then 0 else  sum(so_amt + pos_amt - pos_ret_amt)  /  sum(so_qty + pos_qty - pos_ret_qty + pos_send_qty) end) as avg_saleprice,   
		                        sum(so_qty + pos_qty - pos_ret_qty + pos_send_qty) sale_qty,   
		                        sum(so_amt + pos_amt - pos_ret_amt) sale_amt,
		                        sum(avg_cost_amt) avg_costamt,
		                        sum(avg_profit_amt) avg_profitamt,
                                (case sum(so_amt + pos_amt - pos_ret_amt) when 0 then 0 else sum(avg_profit_amt) /sum(so_amt + pos_amt - pos_ret_amt) end) as avg_rate,
		                        brand_name=(select top 1 item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand=t_bd_item_info.item_brand),
		                        (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
		                        and code_id=t_bd_item_info.pro_code1) as pro_code1,
		                        (select code_name from dbo.t_bd_base_code where type_no = 'S2'
		                        and code_id=t_bd_item_info.pro_code2) as pro_code2,  
		                        (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
		                        and code_id=t_bd_item_info.pro_code3) as pro_code3,  
		                        (select code_name from dbo.t_bd_base_code where type_no = 'S4'
		                        and code_id=t_bd_item_info.pro_code4) as pro_code4,  
		                        (select code_name from dbo.t_bd_base_code where type_no = 'S5'
		                        and code_id=t_bd_item_info.pro_code5) as pro_code5,  
		                        (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
		                        and code_id=t_bd_item_info.pro_code6) as pro_code6,
                                t_bd_item_info.year_no, t_bd_item_info.season_no, 
                                ( CASE WHEN t_bd_item_info.season_no IS NULL
                                            OR t_bd_item_info.season_no = '' THEN ''
                                       ELSE ( SELECT TOP 1
                                                        t_bd_season_code.season_name
                                              FROM      t_bd_season_code
                                              WHERE     t_bd_season_code.season_id = t_bd_item_info.season_no
                                            )
                                  END ) AS season_name ,CONVERT(VARCHAR(15), t_bd_item_info.build_date, 23) AS build_date    
                        FROM     t_da_jxc_daysum,
                                 t_bd_item_cls,
                                 t_bd_item_info
                        WHERE (t_da_jxc_daysum.item_no = t_bd_item_info.item_no) and
                              (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno) and
                              ( t_da_jxc_daysum.oper_date between @beginDate and @endDate ) {0} and 
                              (t_da_jxc_daysum.pos_qty <> 0 or t_da_jxc_daysum.pos_ret_qty<>0 or t_da_jxc_daysum.so_qty<>0 or t_da_jxc_daysum.pos_send_qty <> 0 or t_da_jxc_daysum.avg_profit_amt<>0) 
                         ");
            // Items are grouped without a branch column, so rows from every branch the filter lets
            // through are summed into one row per item. The sort alias sale_amt must match
            // GetDefaultSort.
            sb.Append(@"GROUP BY t_bd_item_info.item_clsno,
                                 t_bd_item_cls.item_clsname,
                                 --substring(t_bd_item_info.item_clsno,1,2)  ,
                                 t_da_jxc_daysum.item_no , 
                                 t_bd_item_info.item_size,
                                 t_bd_item_info.unit_no,  
                                 --t_da_jxc_daysum.branch_no ,   
                                 t_bd_item_info.item_subno ,   
                                 t_bd_item_info.item_name,
                                 t_bd_item_info.item_brand,  
                                 t_bd_item_info.main_supcust,
                                 t_bd_item_info.pro_code1,t_bd_item_info.pro_code2,t_bd_item_info.pro_code3,
                                 t_bd_item_info.pro_code4,t_bd_item_info.pro_code5,t_bd_item_info.pro_code6,
                                 t_bd_item_info.year_no, t_bd_item_info.season_no,t_bd_item_info.build_date
                               order by sale_amt desc");
            #endregion
            #region 处理查询条件、以及角色的数据权限条件
            //查询条件处理
            StringBuilder filter = new StringBuilder();
            // Each optional filter is added only when its trimmed value is non-empty. GetParams
            // uses the same test, so the parameter it names always exists. The LIKE values get a
            // trailing % there, which makes these prefix matches.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_da_jxc_daysum.branch_no like @branch_no");
            }
            //处理灵活查询中的服装类型条件
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            //处理灵活查询中的品牌条件
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_bd_item_info.item_brand like @item_brand ");
            }
            // Branches are matched on the first four characters of branch_no, the same prefix used
            // by the permission clauses below.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                filter.Append(" AND  left(t_da_jxc_daysum.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area ) ");
            }
            // The parameter name here differs from the condition key and must stay as in
            // GetParams.
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_bd_item_info.item_subno like @as_item_subno ");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND  (t_bd_item_info.year_no like @year_no)");
            }
            // The season is an exact match; its parameter gets no wildcard.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                filter.Append(" AND  (t_bd_item_info.season_no = @season_id)");
            }

            //处理用户（操作员）的角色对应的数据授权：数据授权分为商品服装类型和商品品牌两种分类依据
            StringBuilder otherfilter = new StringBuilder();
            // This goes into the stock subquery, so stock_qty sums only branches matching the
            // branch prefix. With no branch given, it sums stock over all branches.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                otherfilter.Append(" AND branch_no like @branch_no");
            }
            // The setting defaults to "0" when absent, which turns on the branch restriction
            // below.
            string goods_sale_show_allbranch_str = _sysSetSrv.GetSystemValByVarId("goods_sale_show_allbranch", "0");
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The branch restriction applies unless the operator is "1001" or the setting is not
            // "0". grantBranch is spliced in as raw SQL, unquoted, so it must already be a valid
            // SQL expression or list.
            if (currentOperId!= "1001" && goods_sale_show_allbranch_str == "0")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For a header branch, the query allows every branch whose header is
                        // grantBranch, plus a trade_type '1' branch whose number equals it.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            filter.AppendFormat(@" AND left(t_da_jxc_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        } 
                        else
                        {
                            // A branch that is not a header sees only rows whose four-character
                            // prefix equals grantBranch.
                            filter.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        // With no granted branch, " AND 1=2" makes the query return no rows rather
                        // than fail.
                        filter.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For area login, rows must be in the granted list. The next clause also
                        // excludes every trade_type '1' branch.
                        filter.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", grantBranch);
                        
                        filter.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        filter.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // In this case grantBranch is only checked for emptiness. Rows are limited
                        // to branches whose header is '0000' and whose trade_type is not '1'.
                        filter.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        filter.Append(" AND 1=2");
                    }
                }
            }

            //商品进销存报表带成本价、毛利润必须同时授权进价和全部商品数据授权才会有数据，其他的报表带此数据也需要设置相同的处理
            DataRightType datarighttype; string rights;
            // The item data-right filter applies only when price data authorization is enabled. If
            // it is enabled and CheckDataGrant returns false, the query is forced empty. Right
            // types other than Brand and Goods add no filter.
            bool useDataAuthor = UsePriceDataAuthorization();
            bool dataAttr = CheckDataGrant(currentOperId, out datarighttype, out rights);
            if (useDataAuthor)
            {
                if (dataAttr)
                {
                    if (datarighttype == DataRightType.Brand)
                    {
                        // When "brand_one_level_6bit" is "1", brands must match the rights list
                        // exactly. Otherwise the 1- or 2-character brand prefix is matched, so a
                        // right on a short code covers every brand starting with it.
                        if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1")
                        {
                            filter.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", rights);
                        }
                        else
                        {
                            filter.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR " +
                                    " left(t_bd_item_info.item_brand,1) IN({0})) ", rights);
                        }


                    }
                    else if(datarighttype == DataRightType.Goods)
                    {
                        // Class rights work by prefix. A right on a 1- or 2-character class covers
                        // all item classes under it.
                        filter.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR " +
                                " left(t_bd_item_info.item_clsno,1) IN({0})) ", rights);
                    }
                }
                else//证明没有数据
                {
                    filter.Append(" AND 1=2");
                }
            }
                          
            // filter fills {0} and otherfilter fills {1}. Their contents are arguments, not format
            // text, so braces inside them are harmless.
            string resultSql = string.Format(sb.ToString(), filter, otherfilter);
            return resultSql;
            #endregion
        }

        /// <summary>
        /// This sort must name a column alias of the query; it matches the template's ORDER BY.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_amt desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parsms = new List<SqlParameter>();

            // These fixed bounds stand in for a missing or unparsable begin or end date, so both
            // @beginDate and @endDate are always present for the BETWEEN.
            DateTime miniDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime maxDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var tmpBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpBeginDate.HasValue)
                {
                    miniDate = tmpBeginDate.Value;
                }
            }
            parsms.Add(new SqlParameter("@beginDate", miniDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var tmpEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpEndDate.HasValue)
                {
                    // When the end date is today or later and the caller passes time, that moment
                    // becomes the upper bound. Otherwise the end date is stretched to 23:59:59
                    // that day. A date given without a time of day would otherwise stop at
                    // midnight and drop its own rows.
                    if (DateTime.Compare(tmpEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        maxDate = time.Value;
                    }
                    else
                    {
                        DateTime dt = tmpEndDate.Value;
                        maxDate = dt.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

            }
            parsms.Add(new SqlParameter("@endDate", maxDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This one parameter serves both the main filter and the stock subquery. The
                // unnumbered @branch_no_ser after it is always added. It holds the trimmed
                // branch_no without the wildcard, or an empty string when the key is absent, and
                // is echoed as the branch_no column.
                parsms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //相应查询条件，注意返回的字段需要一致

            parsms.Add(new SqlParameter("@branch_no_ser", conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>().Trim()  : ""));
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parsms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parsms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parsms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // The name @as_item_subno must match the clause added in GetSqlString for
                // item_subno.
                parsms.Add(new SqlParameter("@as_item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parsms.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // No % is appended because the SQL compares season_no with =.
                parsms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return parsms;
        }
    }

}
