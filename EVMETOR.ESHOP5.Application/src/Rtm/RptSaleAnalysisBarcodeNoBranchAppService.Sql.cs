/*
 * Builds the SQL text and parameter list for a sales analysis report that totals daily sales per
 * item and barcode across branches. GetSqlString fills a three-slot template: slot 0 filters
 * daily-summary rows before grouping, slot 2 filters item and barcode attributes after the joins,
 * and slot 1 is either a supplier-name function call or a masked literal. GetParams supplies the
 * SqlParameter values that those filter fragments name, so each condition key must pass the same
 * presence test in both methods. Both methods read the stock_quey_many_sel and
 * brand_one_level_6bit settings, which choose how class and brand filters are written and bound.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleAnalysisBarcodeNoBranchAppService : BaseReportAppService<RptSaleAnalysisBarcodeNoBranchDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Decides slot 1 of the template: real supplier names through dbo.fn_get_sup_name, or
            // the literal '****' for every row.
            bool supplierVisibleFlag = false;//供应商可见标识
            BranchService branchSrv = new BranchService();
            // Branch "0000" gets supplier names whatever the setting; any other branch gets them
            // only when GetIsSupVisible returns "1".
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                supplierVisibleFlag = true;
            }

            // Inner query e sums t_rm_daysum per item_no and item_barcode, rounded to 4 places,
            // with sum_qty = sale - return + gift and sum_amt = sale - return amount. Inside e,
            // alias b is t_bd_branch_info and g is t_pc_branch_price, so slot 0 conditions on b
            // use branch columns; outside e, b is t_bd_item_info. Example: sum_amt 113 with
            // sale_tax 0.13 gives not_tax_amt 100 and tax_amt 13. real_sale_price falls back to
            // the item price when sum_qty is 0. combine_sta codes outside the CASE list come out
            // NULL. Outer stock_qty is summed over all branches.
            string strSqlTemplate = @"select b.item_name as item_name, 
                b.item_subname,   
                b.unit_no,   
                b.item_size,
                b.item_clsno as item_clsno,
                c.item_clsname,
                b.item_brand,
				b.year_no,sn.season_name, CONVERT(VARCHAR(15), b.newprod_tiem, 23) AS newprod_tiem,
				(case b.combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) as combine_sta,
                d.item_brandname,
                b.sale_price AS sale_branch_price,
                --g.sale_price as sale_branch_price,
                --g.price, 
                b.item_picture,
                b.main_supcust, 
                --f.branch_clsno,
                --f.branch_clsname,
                --r.oper_date as last_purchase_time,                
                cc.color_id,cc.color_name,
                sc.size_id,sc.size_name,
                b.item_subno,   
                 {1} as sup_name,
                round(isnull(e.sum_amt/(1 + isnull(b.sale_tax,0)),0),4) as not_tax_amt,
                round(e.sum_amt - (isnull(e.sum_amt/(1 + isnull(b.sale_tax,0)),0)),4) as tax_amt,
                b.sale_tax  , h.stock_qty, 
                b.sale_price * e.sum_qty as ori_sale_amt,
                case when e.sum_qty = 0 then b.sale_price else round(e.sum_amt / e.sum_qty, 4) end as real_sale_price,   
                e.*
                FROM (
                select a.item_no,a.item_barcode,
                round(sum(a.sale_qty),4) as sale_qty,   
                round(sum(a.sale_amt),4) as sale_amt,
                round(sum(a.ret_qty),4) as ret_qty, 
                round(sum(a.ret_amt),4) as ret_amt,   
                round(sum(a.giv_qty),4) as giv_qty,   
                round(sum(a.giv_amt) ,4) as giv_amt,  
                round(sum(a.dct_amount),4) as pre_amt,
                round(sum(a.sale_qty)-sum(a.ret_qty) +sum(a.giv_qty),4) as sum_qty,
                round(sum(a.sale_amt)-sum(a.ret_amt),4) as sum_amt
                from t_rm_daysum a 
                left join t_pc_branch_price g on g.branch_no = left(a.branch_no,4) and g.item_no=a.item_no
                left join t_bd_branch_info b on  a.branch_no=b.branch_no 
                left join t_im_barcode_stock h on a.item_no=h.item_no  and a.item_barcode=h.item_barcode and a.branch_no = h.branch_no
                {0} 
                group by a.item_no,a.item_barcode )e  
                inner join t_bd_item_barcode bc ON bc.item_no= e.item_no AND bc.item_barcode=e.item_barcode
				inner join t_bd_item_info b on b.item_no = bc.item_no 
                left join t_bd_item_cls c on c.item_clsno = b.item_clsno
                left join t_bd_item_brand d on b.item_brand=d.item_brand
                left join t_bd_season_code sn  ON sn.season_id=b.season_no
                left join t_bd_color_code cc ON  cc.color_id=bc.color_id 				
				left join t_bd_size_code sc ON sc.size_id=bc.size_id
				left join (select item_no,item_barcode, sum(stock_qty) as stock_qty  from t_im_barcode_stock
				group by item_no,item_barcode) h  on e.item_no=h.item_no  and e.item_barcode=h.item_barcode
                {2}";
            // Slot 0 fragment: conditions on daily-summary rows (a), branch info (b) and branch
            // price (g), applied before the GROUP BY. Each filter is added only when its key
            // exists and its trimmed value is non-empty.
            StringBuilder sbCondition = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                sbCondition.Append(" AND a.oper_date >= @beginDate ");
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                sbCondition.Append(" AND a.oper_date <= @endDate ");
            // GetParams appends '%' to this value, so it is a prefix match: "01" selects branch
            // numbers "01", "0101", "0123" and so on.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                sbCondition.Append(" AND a.branch_no LIKE @branch_no");
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                sbCondition.Append(" AND a.item_no LIKE @item_no");
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
                sbCondition.Append(" AND a.item_barcode LIKE @item_barcode");
            // ISNULL turns a missing classification into an empty string, which a non-empty prefix
            // pattern never matches, so unclassified branches drop out.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                sbCondition.Append(" AND ISNULL(b.branch_clsno,'') LIKE @branch_clsno");
            // The divOrganizationType value is bound as @trade_type; the first four characters of
            // the branch number must belong to a branch having that trade type.
            if (conditions.ContainsKey("divOrganizationType")
                && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
                sbCondition.Append(" AND LEFT(ISNULL(b.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            // Exact match on the counter of the joined branch price row; rows with no price row
            // have a NULL counter and are dropped.
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
                sbCondition.Append(" AND  g.counter_id = @rm_counter ");

            // Slot 2 fragment: conditions on item info (b) and barcode (bc), applied to the
            // grouped totals after the outer joins.
            StringBuilder sbCondition2 = new StringBuilder();
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND b.item_subno LIKE @item_subno");
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND b.combine_sta LIKE @combine_sta");
            // Prefix match, since GetParams binds the value with a trailing '%'.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND  (b.year_no like @year_no)");
            // Season, color and size are bound without '%', so they are exact matches.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND  (b.season_no = @season_id)");
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND  (bc.color_id = @color_id)");
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND  (bc.size_id = @size_id)");
            // Style 23 renders the online date as yyyy-mm-dd, so the prefix parameter lets a year
            // alone, or a year and month, match every day in that span.
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND CONVERT(VARCHAR(15), b.newprod_tiem, 23) like @online_year");
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND b.main_supcust LIKE @supcust_no");
            // When this setting equals "1", class and brand filters accept several ';'-separated
            // values; GetParams reads the same setting and must see the same value.
            string sq_flag = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (sq_flag == "1")
                {
                    string ss = conditions["item_clsno"].ToObject<string>().Trim();
                    // Each piece gets its own numbered placeholder. Example: "01;02" produces
                    // b.item_clsno like @item_clsno0 + '%' or b.item_clsno like @item_clsno1 +
                    // '%'. Here the '%' is appended inside SQL, not in the parameter value.
                    String[] sss = ss.Split(';');
                    string itemclsno = "";
                    if (sss != null && sss.Length > 0)
                    {
                        for (int i = 0; i < sss.Length; i++)
                        {
                            if (i == 0)
                            {
                                itemclsno = itemclsno + " b.item_clsno like @item_clsno" + i + " + '%'";
                            }
                            else
                            {
                                itemclsno = itemclsno + "  or b.item_clsno like @item_clsno" + i + " + '%'";
                            }
                        }
                    }
                    // The parentheses keep the OR chain from escaping the surrounding AND
                    // conditions.
                    sbCondition2.Append(" AND ( " + itemclsno + ") ");
                }
                else
                {
                    // Single-value mode: the parameter already carries the trailing '%', giving
                    // one prefix match.
                    sbCondition2.Append(" AND b.item_clsno LIKE @item_clsno");
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Read here but only consulted when multi-select is off; a value of "1" makes the
                // brand filter an exact match.
                string brandJudgeLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                // Multi-select takes precedence over brandJudgeLevel, building the same numbered
                // prefix chain as the class filter.
                if (sq_flag == "1")
                {
                    string ss = conditions["item_brand"].ToObject<string>().Trim();
                    String[] sss = ss.Split(';');
                    string itembrand = "";
                    if (sss != null && sss.Length > 0)
                    {
                        for (int i = 0; i < sss.Length; i++)
                        {
                            if (i == 0)
                            {
                                itembrand = itembrand + " b.item_brand like @item_brand" + i + " + '%'";
                            }
                            else
                            {
                                itembrand = itembrand + "  or b.item_brand like @item_brand" + i + " + '%'";
                            }
                        }
                    }
                    sbCondition2.Append(" AND ( " + itembrand + ") ");
                }
                else if (brandJudgeLevel == "1")
                {
                    // Exact brand match; GetParams binds this value without '%'.
                    sbCondition2.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    // Prefix brand match; GetParams appends '%'.
                    sbCondition2.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND b.combine_sta LIKE @combine_sta");

            //权限处理
            bool flag_supper = _grantSrv.SuperGrant_flag(currentOperId);//超级权限标识
            // The grant string is inserted into SQL text, not bound as a parameter, so it must
            // already be a valid SQL literal or comma list.
            string grantBranchStr = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" and operators with the super grant flag skip every branch
            // restriction below.
            if (currentOperId != "1001" && flag_supper != true)
            {
                // Non-"0000" login: rows are limited to the granted branch, or to nothing when no
                // grant exists.
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(grantBranchStr))
                    {
                        // For a header branch, rows come from branches whose branch_header equals
                        // the grant, plus the grant branch itself when its trade_type is '1'.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            sbCondition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                + grantBranchStr + " or (trade_type = '1' and branch_no =" + grantBranchStr + ") )");
                        }
                        else
                        {
                            // Ordinary branch: only rows whose first four branch characters equal
                            // the grant.
                            sbCondition.Append(" AND left(a.branch_no,4)=" + grantBranchStr);
                        }
                    }
                    else
                    {
                        // An empty grant forces a false condition, so the report returns no rows.
                        sbCondition2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Area login at "0000": rows must lie in the granted list and not belong to
                    // any branch with trade_type '1'.
                    if (!String.IsNullOrEmpty(grantBranchStr))
                    {
                        sbCondition.Append(" AND left(a.branch_no,4) IN(" + grantBranchStr + ")");
                        sbCondition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbCondition2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Here the grant string is only checked for emptiness; rows are kept from
                    // branches outside the listed set of branches with a header other than "0000"
                    // or with trade_type '1'.
                    if (!String.IsNullOrEmpty(grantBranchStr))
                    {
                        sbCondition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        // Added to slot 0, so every daily-summary row is filtered out and the
                        // result is empty.
                        sbCondition.Append(" AND 1=2");
                    }
                }
            }

            //价格数据权限
            DataRightType dataRightType;
            // Filled by CheckDataGrant with a list that is placed into IN(...) as SQL text.
            string dataRightValues = null;

            // Without price data authorization no brand or class restriction is added, whatever
            // CheckDataGrant returns.
            bool hasPriceAuthorization = this.UsePriceDataAuthorization();
            // Its out values are read only when hasPriceAuthorization is true.
            bool checkGrant = this.CheckDataGrant(currentOperId,
                out dataRightType,
                out dataRightValues);
            if (hasPriceAuthorization)
            {
                if (checkGrant == true)
                {
                    if (dataRightType == DataRightType.BrandType)
                    {
                        string brandCon = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandCon == "1")
                        {
                            // Exact brand list; dataRightValues must already be a SQL list of
                            // quoted values.
                            sbCondition2.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightValues);
                        }
                        else
                        {
                            // Matches a granted code against the first two or the first one brand
                            // characters; brand "123456" passes when the list holds "12" or "1".
                            sbCondition2.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightValues);
                        }
                    }
                    else if (dataRightType == DataRightType.ClassificationType)
                    {
                        // Same two-or-one character prefix test on the item class number.
                        sbCondition2.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightValues);
                    }
                }
                else
                {
                    // Authorization is on but no grant was found, so the report returns no rows.
                    sbCondition2.Append(" AND 1=2");
                }
            }

            // "WHERE 1=1" lets every fragment start with AND; an empty builder yields no WHERE at
            // all.
            string strCondition = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            string strCondition2 = sbCondition2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition2.ToString()) : "";

            // Argument order matches the template slots: {0} inner filter, {1} supplier-name
            // expression, {2} outer filter.
            string strSql = string.Format(strSqlTemplate, strCondition, supplierVisibleFlag ? "dbo.fn_get_sup_name(b.main_supcust, 'S')" : "'****'", strCondition2);

            return strSql;
        }

        /// <summary>
        /// Builds one SqlParameter for each placeholder GetSqlString may emit, using the same key
        /// checks. time, when given, replaces the end bound for end dates of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound when the value converts to no date.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBeginDate.HasValue)
                    beginDate = dtBeginDate.Value;

                sqlParams.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEndDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound when the value converts to no date.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEndDate.HasValue)
                {
                    // An end date of today or later, with time supplied, uses time as the bound.
                    // Otherwise the bound becomes the end of that day: midnight plus 23 hours, 59
                    // minutes and 59 seconds.
                    if (DateTime.Compare(dtEndDate.Value, DateTime.Now.Date) >= 0
                           && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        var dt = dtEndDate.Value;
                        var dt2 = dt.AddHours(23);
                        endDate = dt2.AddMinutes(59).AddSeconds(59);
                    }
                }

                sqlParams.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the LIKE into a prefix match.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            // Must give the same result as the read in GetSqlString so that placeholders and
            // parameters line up.
            string sq_flagItem = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (sq_flagItem == "1")
                {
                    sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                    // One parameter per piece, indexed the same way as the placeholders in
                    // GetSqlString; values carry no '%' because the SQL appends it.
                    string[] clsnos = conditions["item_clsno"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < clsnos.Length; i++)
                        sqlParams.Add(new SqlParameter("@item_clsno" + i, clsnos[i]));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brandJudgeLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (sq_flagItem == "1")
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    // Same numbering as the brand placeholders; values carry no '%' since the SQL
                    // adds it.
                    string[] brands = conditions["item_brand"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < brands.Length; i++)
                        sqlParams.Add(new SqlParameter("@item_brand" + i, brands[i]));
                }
                else if (brandJudgeLevel == "1")
                {
                    // No '%' so the = comparison in the SQL matches the exact brand.
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("divOrganizationType")
                && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Bound under the name the trade-type subquery expects, not under the condition
                // key.
                sqlParams.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // No '%' is added, so the LIKE behaves as an exact match unless the value itself
                // holds wildcard characters.
                sqlParams.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            FilterExactQueryFields(conditions, sqlParams);

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season, color and size are bound without '%' to match their = comparisons.
                sqlParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Prefix of the yyyy-mm-dd text produced by CONVERT style 23.
                sqlParams.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }
            // Exact value for the counter comparison on the branch price table.
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
                sqlParams.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim()));

            FilterExactQueryFields(conditions, sqlParams);

            return sqlParams;
        }
    }
}
