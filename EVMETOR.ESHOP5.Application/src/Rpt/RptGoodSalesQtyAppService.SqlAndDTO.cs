/*
 * Builds the SQL text and parameter list for a per-item sales report that sums daily summary rows
 * over a date range, groups them by item, sorts by sold quantity descending and keeps the top N
 * rows. GetSqlString fills a query template through three string.Format placeholders: {0} gets the
 * filter clauses, {1} the supplier column expression and {2} the stock-subquery branch filter.
 * GetParams reads the same conditions dictionary with the same "present and non-blank" checks, so
 * each optional clause and its parameter appear together. Operator branch scope, area login, a
 * system setting and brand or category data rights narrow the rows further. The DTO holds the
 * returned columns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptGoodSalesQtyAppService : BaseReportAppService<RptGoodSalesQtyDTO>
    {
        /// <summary>
        /// Works in three stages: it picks the row limit and supplier visibility, appends the
        /// template and GROUP BY, then builds the filter and stock strings. At the end it merges
        /// everything with string.Format, so the template must stay a valid format string.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //判断是否可查看供应商
            bool showAccessprice = false;
            // showAccessprice only chooses what fills {1}: the supplier name function or the
            // literal '****'. It is true for branch "0000" or when GetIsSupVisible returns "1".
            BranchService branchService = new BranchService();
            if (currentBranchNo == "0000" || branchService.GetIsSupVisible(currentBranchNo) == "1")
            {
                showAccessprice = true;
            }
            StringBuilder sql = new StringBuilder();
            string top = string.Empty;

            // A missing or blank "top" falls to the else branch and gives "100".
            if (conditions.ContainsKey("top") && !string.IsNullOrEmpty(conditions["top"].ToObject<string>().Trim()))
            {
                int topCount;
                // Only a non-negative integer passes through. For example, "20" gives 20, while
                // "-5" or "abc" gives "100". "0" passes and returns no rows.
                top = int.TryParse(conditions["top"].ToObject<string>().Trim(), out topCount) && topCount >= 0 ? topCount.ToString() : "100";
            }
            else
            {
                top = "100";
            }
            // The limit is concatenated into the text, which is why it must come only from the
            // parsed integer or the "100" default.
            sql.Append("SELECT  top " + top + " ");
            // Quantity includes pos_send_qty, but amount has no matching send term. Both ratios
            // guard against zero. A zero quantity sum gives avg_saleprice 0 instead of a division,
            // and profit 30 on amount 120 gives avg_rate 0.25. Stock is summed across branches
            // unless {2} narrows it. The last condition drops days with no movement.
            sql.Append(@"
			                     t_bd_item_info.item_clsno,item_clsname,item_brand,item_size,unit_no,t_da_jxc_daysum.item_no,item_subno,item_name,main_supcust,left(t_bd_item_info.item_clsno,2) as p_item_clsno,
item_picture=max(t_bd_item_info.item_picture),@branch_no_ser as branch_no,
                                (select top 1 item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno=left(t_bd_item_info.item_clsno,2)) as p_item_clsname,
                                (select sum(isnull(stock_qty,0)) from t_im_branch_stock where t_im_branch_stock.item_no=t_da_jxc_daysum.item_no  {2}) as stock_qty,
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
                                  END ) AS season_name ,
                                {1} AS main_sup    ,CONVERT(VARCHAR(15), t_bd_item_info.build_date, 23) AS build_date 
                        FROM     t_da_jxc_daysum,
                                 t_bd_item_cls,
                                 t_bd_item_info
                        WHERE (t_da_jxc_daysum.item_no = t_bd_item_info.item_no) and
                              (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno) and 
                              ( t_da_jxc_daysum.oper_date between @beginDate and @endDate ) {0} and 
                              (t_da_jxc_daysum.pos_qty <> 0 or t_da_jxc_daysum.pos_ret_qty<>0 or t_da_jxc_daysum.so_qty<>0 or t_da_jxc_daysum.pos_send_qty <> 0 or t_da_jxc_daysum.avg_profit_amt<>0) 
                         ");
            // Every non-aggregated SELECT column must be listed here; item_picture escapes this
            // only through max(). Branch is not grouped, so each row totals all matching branches.
            // The branch_no column just echoes @branch_no_ser. Ordering by sale_qty together with
            // TOP gives the best sellers.
            sql.Append(@"GROUP BY t_bd_item_info.item_clsno,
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
                               order by sale_qty desc");
            // Every clause in whereSql starts with AND because it is placed into {0}, right after
            // the date condition.
            StringBuilder whereSql = new StringBuilder();
            //数据过滤
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%", so this is a prefix match: "01" matches "0101".
                whereSql.Append(" AND t_da_jxc_daysum.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Compares the first four characters of the summary branch_no with branches whose
                // class starts with the requested area prefix.
                whereSql.Append(" AND  left(t_da_jxc_daysum.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area ) ");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.item_subno like @as_item_subno ");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND  (t_bd_item_info.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Unlike the other filters, season is an exact match, and its parameter gets no
                // "%".
                whereSql.Append(" AND  (t_bd_item_info.season_no = @season_id)");
            }
            // Goes into {2} inside the stock subquery, where the unqualified branch_no belongs to
            // t_im_branch_stock. Stock then follows the same branch prefix as sales.
            StringBuilder stockSql = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                stockSql.Append(" AND branch_no like @branch_no");
            }


            #region 当currentOperId != 1001时 做门店、区域的非空过滤
            //商品销售统计，登录账号查看全部门店数据，不受门店数据过滤
            string goodSaleShowAllbranch = _sysSetSrv.GetSystemValByVarId("goods_sale_show_allbranch", "0");
            // grantBranch is fetched before the condition below and is used only inside it.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The whole scope block is skipped for operator "1001" or when the setting is anything
            // other than "0". Those callers see every branch.
            if (currentOperId != "1001" && goodSaleShowAllbranch == "0")//登陆帐号不为admin且系统参数goods_sale_show_allbranch为0时判断（默认尽统计登陆门店,如果只是登陆账号有查看全部门店统计的需求，可以在系统表加个参数，设置成1）
            {
                if (currentBranchNo != "0000")//不是总部
                {
                    if (!string.IsNullOrEmpty(grantBranch))//做门店、区域的非空过滤
                    {
                        // For a header branch, the scope covers branches whose header equals
                        // grantBranch, plus grantBranch itself if its trade_type is '1'.
                        // grantBranch is inserted as text.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereSql.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            // A non-header branch sees only summary rows whose first four
                            // characters equal grantBranch.
                            whereSql.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        // "1=2" is false for every row, so an operator with no granted branch gets
                        // an empty report instead of an unfiltered one.
                        whereSql.Append(" AND 1=2");
                    }
                }
                else//是总部
                {
                    if (isAreaLogin == true)//判断是否区域登录账号
                    {
                        if (!string.IsNullOrEmpty(grantBranch))//做门店、区域的非空过滤
                        {
                            // Area logins at head office are limited to the granted list. That
                            // list is inserted verbatim into IN(...), so it must already be SQL
                            // list text.
                            whereSql.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", grantBranch);
                            whereSql.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                        {
                            whereSql.Append(" AND 1=2");
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(grantBranch))//做门店、区域的非空过滤
                        {
                            // Here grantBranch is only checked for emptiness. The clause keeps
                            // branches whose header is "0000" and whose trade_type is not '1'.
                            whereSql.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                        {
                            whereSql.Append(" AND 1=2");
                        }
                    }
                }
            }
            #endregion

            #region 价格带过滤
            //价格带过滤
            DataRightType dataRight = default(DataRightType);
            string dataGrantValue = null;
            // Both checks run before the branch below, and CheckDataGrant fills dataRight and
            // dataGrantValue through out parameters.
            bool isUsePriceAuthem = UsePriceDataAuthorization();
            bool grantDataBool = CheckDataGrant(currentOperId, out dataRight, out dataGrantValue);
            // When the price-band scheme is off, no data-right clause is added at all.
            if (isUsePriceAuthem)
            {//如果数据过滤方案有用到价格带
                if (grantDataBool)
                {
                    // With a grant of a type other than Brand or Cate, neither branch matches and
                    // nothing is appended.
                    if (dataRight == DataRightType.Brand)
                    {//品牌
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With the setting "1", the full brand code must be in the list. Otherwise
                        // a one- or two-character prefix is enough, so brand "AB12" passes if the
                        // list holds 'AB' or 'A'.
                        if (brand_one_level_6bit == "1")
                        {
                            whereSql.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataGrantValue);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataGrantValue);
                        }
                    }
                    else if (dataRight == DataRightType.Cate)
                    {//类别
                        // Category uses the same prefix rule: item_clsno "0305" passes when the
                        // list holds '03' or '0'.
                        whereSql.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataGrantValue);
                    }
                }
                else
                {
                    // Price-band authorization is on but no grant was found, so every row is
                    // excluded.
                    whereSql.Append(" AND 1=2");
                }
            }
			#endregion

            // Argument order must match the placeholders: whereSql to {0}, the supplier expression
            // to {1} and stockSql to {2}. A literal brace added to the template would need
            // doubling.
            string sqlString = string.Format(sql.ToString(), whereSql, (showAccessprice ? "dbo.fn_get_sup_name(t_bd_item_info.main_supcust, 'S')" : "'****'"), stockSql);
            return sqlString;
        }

        /// <summary>
        /// Parameter names must match those in GetSqlString, and each optional one uses the same
        /// presence-and-blank test as its clause. A clause without its parameter, or the reverse,
        /// breaks the query.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            // These wide defaults stand in when either date is missing, blank or converts to null,
            // so the BETWEEN condition always has two values.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tempDate.HasValue)
                {
                    beginDate = tempDate.Value;
                }
            }
            ps.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDate = conditions["endDate"].ToObject<DateTime?>();
                if (tempDate.HasValue)
                {
                    // An end day of today or later, with a time supplied, uses that time as the
                    // upper bound. Any earlier day is stretched by 23:59:59, so a midnight end
                    // date covers that whole day.
                    if (DateTime.Compare(tempDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // This adds to whatever time tempDate already carries. A value that is not
                        // at midnight therefore ends past its own day.
                        endDate = tempDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            ps.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the LIKE clauses into prefix matches.
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // Always added because the template always uses @branch_no_ser. Only ContainsKey is
            // checked here, so an absent key gives an empty string and a blank value gives its
            // trimmed text.
            ps.Add(new SqlParameter("@branch_no_ser", conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>().Trim() : ""));
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@as_item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Added without "%", matching the "=" comparison in the season clause.
                ps.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return ps;
        }
    }

    public partial class RptGoodSalesQtyDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 商品号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品子名称
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? avg_costamt { get; set; }
        /// <summary>
        /// 销售毛利
        /// </summary>
        public decimal? avg_profitamt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? avg_rate { get; set; }
        /// <summary>
        /// 平均售价
        /// </summary>
        public decimal? avg_saleprice { get; set; }
        /// <summary>
        /// 商品类别名
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 大类
        /// </summary>
        public string p_item_clsno { get; set; }
        /// <summary>
        /// 大类名
        /// </summary>
        public string p_item_clsname { get; set; }
        /// <summary>
        /// 品牌名
        /// </summary>
        public string brand_name { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 主供应商
        /// </summary>
        public string main_sup { get; set; }
    }
}
