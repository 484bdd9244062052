/*
 * Builds the SQL text, totals expression, parameters and default sort that the report base class
 * uses to list stock per branch and style (item_subno). GetSqlString returns a SELECT with two
 * placeholders: {0} receives a WHERE clause built from the filter conditions, the operator's
 * branch scope and data rights, and {1} receives either the supplier-name column or a '****' mask.
 * GetParams checks the same condition keys and adds one SqlParameter for each @name that the WHERE
 * clause refers to, so any change to a filter has to be made in both methods. Stock quantity and
 * amount are summed per branch and style, after each quantity has been zeroed according to the
 * operator's stock rights.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存状况查询--店铺款号汇总
    /// </summary>
    public partial class RptStockQueryWSItemSubnoSumAppService : BaseReportAppService<RptStockQueryWSDTO>
    {
        /// <summary>
        /// 系统设置增删改查服务
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Holds the SELECT template with its {0} and {1} placeholders until string.Format
            // fills them at the end.
            string fullSql = "";
            bool supplerVisible = false;

            // Supplier names are shown for branch "0000", or when the branch service returns "1"
            // for the login branch; otherwise {1} becomes the literal '****', so the sup_name
            // column is still present.
            BranchService bs = new BranchService();
            if (currentBranchNo == "0000" || bs.GetIsSupVisible(currentBranchNo) == "1")
            {
                supplerVisible = true;
            }

            // These flags are strings "0"/"1" because they are pasted into the SQL as quoted
            // literals and compared there, not in C#.
            string seeAllStockFlag = "0"; //是否可查看库存数量 0：否  1：是
            string seeOtherStockFlag = "0"; //是否可查看其它店铺库存数量 0：否 1：是
            string viewType = "0";
            string loginBranchNo = currentBranchNo;
            string loginOperNo = currentOperId;


            // An area login sets viewType to "1", and the SQL then applies only the own-stock
            // right to every branch, whether or not it is the login branch.
            if (isAreaLogin)
            {
                viewType = "1";
            }


            // Two separate rights: seeing stock quantities at all, and seeing other branches'
            // quantities. Each one only switches its matching flag to "1".
            OperGrantService grantSrv = new OperGrantService();
            bool hasSeeStockRight = grantSrv.HasStockRight(loginOperNo);
            bool hasSeeOtherBranchStockRight = grantSrv.HasOtherStockRight(loginOperNo);

            if (hasSeeStockRight)
            {
                seeAllStockFlag = "1";
            }

            if (hasSeeOtherBranchStockRight)
            {
                seeOtherStockFlag = "1";
            }





            StringBuilder select = new StringBuilder();
            // Column list of the outer query. newprod_tiem is formatted with CONVERT style 23
            // (yyyy-mm-dd), and the online_year filter relies on that same text form. sup_name =
            // {1} is filled at the end with either sup.sup_name or '****'.
            select.Append(
                @"                                       
                    SELECT 
                        branch_no = s.branch_no, 
                        branch_name = dbo.fn_get_branch_name(s.branch_no), 
                        item_no = s.item_no, 
                        item_name = i.item_name,
                        i.item_picture,
                        sn.season_name,
                        i.year_no,
                        CONVERT(VARCHAR(15), i.newprod_tiem, 23) as newprod_tiem,

                        stock_qty = s.stock_qty,       

                        stock_amt = s.stock_amt,
                        purchase_spec = i.purchase_spec,

                                        
                        item_subno = i.item_subno,
                    
                        item_rem = i.item_rem,
                        item_supcust = i.item_supcust,
                        unit_no = i.unit_no,
                        item_size = i.item_size,
                        item_clsno = i.item_clsno, 
                        item_brand = i.item_brand, 
                        branch_clsno = info.branch_clsno,
                        sup_name = {1},
                        item_clsname = c.item_clsname, 
                        item_brandname = b.item_brandname,
                        branch_clsname = ba.branch_clsname,                        

                        item_subname=i.item_subname ");
            // The derived table x joins branch stock to item info and groups by branch_no and
            // item_subno, so all items of one style in one branch become one row. The join on
            // min(item_no) per item_subno then picks one representative item, and the outer joins
            // use it for name, picture and price. In the quantity CASE, operator '1001' gets the
            // raw quantity. Otherwise, with viewType '1' the quantity depends on the own-stock
            // flag; with viewType '0' a row whose first four branch characters equal the login
            // branch uses the own-stock flag, and any other branch uses the other-stock flag.
            // stock_amt sums the same masked quantity times avg_cost: quantities 3 at cost 10 and
            // 2 at cost 12 give 54.
            select.Append(@"
                     FROM
                       (
					        select x.*,b.item_no from 
					        (
						        select 
							        branch_no ,
							        item_subno ,
							        stock_qty = sum(
								        case when '" + loginOperNo + @"' <> '1001' then
                                        case '" + viewType + @"'
                                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                                        then
                                        --库存数量(1001和操作员)             
                                        case '" + seeAllStockFlag + @"'  when '1' then a.stock_qty 
                                                                when '0' then 0 end 
                        
                                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                                        then   
                                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                                case when left(a.branch_no,4) = '" + loginBranchNo + @"'
                                                then  case '" + seeAllStockFlag + @"'  when '1' then a.stock_qty 
                                                                when '0' then 0 end 
                                                else   case '" + seeOtherStockFlag + @"' when '1' then a.stock_qty 
                                                                when '0' then 0 end 
                                                end
                        
                                        end
                                    else a.stock_qty
                                    end ),
							        stock_amt = sum(
								        (case when '" + loginOperNo + @"' <> '1001' then
                                        case '" + viewType + @"'
                                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                                        then
                                        --库存数量(1001和操作员)             
                                        case '" + seeAllStockFlag + @"'  when '1' then a.stock_qty 
                                                                when '0' then 0 end 
                        
                                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                                        then   
                                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                                case when left(a.branch_no,4) = '" + loginBranchNo + @"'
                                                then  case '" + seeAllStockFlag + @"'  when '1' then a.stock_qty 
                                                                when '0' then 0 end 
                                                else   case '" + seeOtherStockFlag + @"' when '1' then a.stock_qty 
                                                                when '0' then 0 end 
                                                end
                        
                                        end
                                    else a.stock_qty
                                    end) * a.avg_cost)   
						        from t_im_branch_stock a with(nolock) 
						        inner join t_bd_item_info b on a.item_no=b.item_no
						        group by branch_no,item_subno 
					        ) x
					        left join (select min(item_no)item_no,item_subno from t_bd_item_info group by item_subno) b 
					        on x.item_subno=b.item_subno
				
                       )as s  
				
                        INNER JOIN t_bd_item_info i ON s.item_no = i.item_no
				        INNER JOIN t_bd_branch_info info ON info.branch_no=left(s.branch_no,4) 
				        INNER JOIN t_pc_branch_price p  with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no 
                        LEFT JOIN t_bd_item_cls c ON  c.item_clsno = i.item_clsno 
                        LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand
                        LEFT JOIN t_bd_season_code sn ON sn.season_id=i.season_no	
                        LEFT JOIN t_bd_supcust_info sup ON sup.supcust_no = i.main_supcust AND sup.supcust_flag = 'S'
                        LEFT JOIN t_bd_branch_area ba ON ba.branch_clsno = info.branch_clsno 
                        {0}   
            ");

            // The template must contain no braces other than {0} and {1}, because string.Format at
            // the end would throw on any others.
            fullSql = select.ToString();

       

            // Each clause begins with " AND" so it can follow "WHERE 1=1". A filter applies only
            // when its key is present and its trimmed text is non-empty. GetParams uses the same
            // test, so a parameter exists exactly when its clause does.
            StringBuilder whereCon = new StringBuilder();
            if (conditions.ContainsKey("branch_no") &&
            !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends '%', so this is a prefix match: "01" matches any branch number
                // that starts with 01.
                whereCon.Append(" AND s.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") &&
            !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Matches the style's representative item number by prefix, or any element row of
                // that item in the four-character parent branch whose comb_item_no matches the
                // same prefix.
                whereCon.Append(" AND ( s.item_no LIKE @item_no or EXISTS(SELECT 1 FROM t_bd_item_element ee WHERE ee.item_no = s.item_no and ee.branch_no = left(s.branch_no,4) and ee.comb_item_no LiKE @item_no)  )");
            }
            if (conditions.ContainsKey("item_subno") &&
            !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                whereCon.Append(" AND i.item_subno LIKE @item_subno");
            }


            // When the "stock_quey_many_sel" setting is "1", the class and brand filters take
            // semicolon-separated lists. The value is read once here and reused for brand;
            // GetParams reads the setting again for itself.
            string mSel = sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") &&
            !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (mSel == "1")
                {
                    string Sql = conditions["item_clsno"].ToObject<string>().Trim();
                    // For "01;02" this builds " i.item_clsno like @item_clsno0  or i.item_clsno
                    // like @item_clsno1". An input such as "01;" gives a second, empty entry, and
                    // its parameter "%" matches every class.
                    string[] array = Sql.Split(';');
                    string NewSql = "";
                    if (array != null && array.Length > 0)
                    {
                        for (int i = 0; i < array.Length; i++)
                        {
                            if (i == 0)
                            {
                                NewSql += " i.item_clsno like @item_clsno" + i;
                            }
                            else
                            {
                                NewSql += "  or i.item_clsno like @item_clsno" + i;
                            }
                        }
                    }

                    // The parentheses keep the OR chain from escaping the surrounding AND
                    // conditions.
                    whereCon.Append(" AND ( " + NewSql + ") ");
                }
                else
                {
                    // Single-value mode: a prefix match against the value GetParams suffixes with
                    // '%'.
                    whereCon.Append(" AND i.item_clsno LIKE @item_clsno");
                }
            }
            if (conditions.ContainsKey("item_brand") &&
            !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {

                // The multi-select setting takes precedence over "brand_one_level_6bit". When only
                // the latter is "1", the brand is compared with '=', and GetParams then sends the
                // value without '%'.
                var brandType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (mSel == "1")//针对多品牌查询
                {
                    string Sql = conditions["item_brand"].ToObject<string>().Trim();
                    string[] array = Sql.Split(';');
                    string NewSql = "";
                    if (array != null && array.Length > 0)
                    {
                        for (int i = 0; i < array.Length; i++)
                        {
                            if (i == 0)
                            {
                                NewSql += " i.item_brand like @item_brand" + i;
                            }
                            else
                            {
                                NewSql += "  or i.item_brand like @item_brand" + i;
                            }
                        }
                    }

                    whereCon.Append(" AND ( " + NewSql + ") ");
                }
                else if (brandType == "1")//查询的品牌存的是一级品牌
                {
                    whereCon.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    whereCon.Append(" AND i.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") &&
            !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Matches the item's main_supcust, not item_supcust. GetParams decides whether the
                // pattern is exact or a prefix.
                whereCon.Append(" AND i.main_supcust LIKE @supcust_no");

            }
            if (conditions.ContainsKey("item_rem") &&
            !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                whereCon.Append(" AND i.item_rem LIKE @item_rem");

            }
            if (conditions.ContainsKey("item_name") &&
    !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                whereCon.Append(" AND i.item_name LIKE @item_name");

            }
            if (conditions.ContainsKey("item_supcust") &&
   !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                whereCon.Append(" AND i.item_supcust LIKE @item_supcust");

            }
            if (conditions.ContainsKey("branch_clsno") &&
            !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL turns a branch with no class into '', which fails any non-empty prefix
                // pattern.
                whereCon.Append(" AND ISNULL(info.branch_clsno,'')" + " LIKE @branch_clsno");
            }
            // stock_less and stock_more compare against the summed, rights-masked quantity, so a
            // branch whose stock is hidden counts as 0. With stock_less 1, such branches are still
            // returned.
            if (conditions.ContainsKey("stock_less") &&
          !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>() is decimal stock_less)
            {
                whereCon.Append(" AND s.stock_qty < @stock_less");
            }
            if (conditions.ContainsKey("stock_more") &&
                !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) &&
                conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                whereCon.Append(" AND s.stock_qty > @stock_more");
            }
            // Dropping rows with quantity 0 also drops rows whose quantity was zeroed by missing
            // rights.
            if (conditions.ContainsKey("only_validStock") &&
                conditions["only_validStock"].ToObject<bool>())
            {
                //只显示有效库存，过滤掉库存数量为0的记录
                whereCon.Append(" AND s.stock_qty <> 0");
            }
            // Only when the key is present and false are items with sale_flag 2 on the branch
            // price row excluded; if the key is absent, no filter is added.
            if (conditions.ContainsKey("obsolete_item") &&
                !conditions["obsolete_item"].ToObject<bool>())
            {
                //过滤掉停用商品
                whereCon.Append(" AND p.sale_flag <> 2");
            }
            // year_no and online_year are prefix matches, the latter against the yyyy-mm-dd text,
            // so a year or year-month prefix works. season_id is compared exactly.
            if (conditions.ContainsKey("year_no") &&
            !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                whereCon.Append(" AND i.year_no like @year_no ");
            }
            if (conditions.ContainsKey("season_id") &&
           !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                whereCon.Append(" AND i.season_no=@season_id");
            }
            if (conditions.ContainsKey("online_year") &&
          !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                whereCon.Append(" AND CONVERT(VARCHAR(15), i.newprod_tiem, 23) like @online_year");
            }


            // Branch scoping is skipped entirely for operator "1001" and for any operator that
            // SuperGrant_flag reports as true. "Look_Other_Stock" widens what the remaining
            // operators can see.
            bool isHeaderOper = _grantSrv.SuperGrant_flag(currentOperId);
            bool isLookOtherStock = SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";

            if (currentOperId != "1001" && !isHeaderOper)
            {
                // The returned text is pasted into an IN(...) list. It is computed for every
                // scoped operator but used only by an area login without Look_Other_Stock.
                string grantBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo,
                    true);

                //区域经理，如果只能看本区域则过滤 区域只能查看直营店
                if (isAreaLogin)
                {
                    if (!isLookOtherStock)
                    {
                        // Area logins see only branches whose header is '0000' and whose
                        // trade_type is not '1'. Without Look_Other_Stock they are further limited
                        // to the granted branches.
                        whereCon.Append(" AND info.branch_no IN(" + grantBranchs + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {
                        whereCon.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // Branch "0000" gets the same header and trade-type limit as an area login
                        // that can look at other stock.
                        whereCon.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                    else if (IsBranchHeader(currentBranchNo)) //如果登录的是加盟商，只能看到他自己管理的所有直营店
                    {
                        // A header branch sees the branches it heads, plus itself when its own
                        // trade_type is '1'.
                        whereCon.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo +"')) ");
                    }
                    else if (isLookOtherStock)//直营店情况
                    {
                        // With Look_Other_Stock, if the login branch's header is '0000', every
                        // branch except '0000' with trade_type not '1' is visible; otherwise the
                        // visible branches are those with trade_type not '1' that share the login
                        // branch's header.
                        whereCon.Append(@" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + @"') 
                                and info.branch_no!='0000' and info.trade_type!='1' ) 
                            or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                    }
                    else
                    {
                        // In every remaining case only the login branch itself is visible.
                        whereCon.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                    }

                }
            }


            #region  按数据权限查询

            // Data rights apply only when UsePriceDataAuthorization is true. In that case, an
            // operator without a data grant gets "AND 1=2", which returns no rows, and a grant
            // type other than Brand or Category adds nothing.
            bool usepriceauth = UsePriceDataAuthorization();
            DataRightType dtType = default(DataRightType);
            string dtVas = null;
            // dtVas is pasted into IN(...) as it is, so it must already be a quoted,
            // comma-separated list.
            bool checkdtInfo = CheckDataGrant(currentOperId, out dtType, out dtVas);
            if (usepriceauth == true)
            {
                if (checkdtInfo == true)//存在数据权限
                {
                    if (dtType == DataRightType.Brand)
                    {
                        string brandType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandType == "1")
                        {
                            // b here is the outer brand table. An item with no brand row has a
                            // null b.item_brand, which fails IN, so the item is excluded.
                            whereCon.AppendFormat(" AND (b.item_brand IN({0})) ", dtVas);
                        }
                        else
                        {
                            // Matches on the first two or the first one characters: brand "A105"
                            // passes when the list holds 'A1' or 'A'. The category rule below
                            // works the same way on c.item_clsno.
                            whereCon.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dtVas);
                        }
                    }
                    else if (dtType == DataRightType.Category)
                    {
                        whereCon.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", dtVas);
                    }
                }
                else
                { whereCon.Append(" AND 1=2"); }
            }
            #endregion

            // Only items with item_stock '1' are reported, whatever filters were chosen.
            string where = string.Format(" WHERE 1=1  AND i.item_stock = '1' {0}", whereCon.ToString());
            // {0} in the SELECT text receives the WHERE clause and {1} the supplier name or its mask.
            string sql = string.Format(fullSql, where, supplerVisible ? "sup.sup_name" : "'****'");
            return sql;
        }

        /// <summary>
        /// Totals expression over the aliased result columns stock_qty and stock_amt; renaming
        /// either alias in the SELECT means changing it here too.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty,SUM(stock_amt) AS stock_amt";
        }
        /// <summary>
        /// 代码数据库参数
        /// </summary>
        /// <param name="conditions">前台查询条件</param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parmList = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") &&
            !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parmList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") &&
            !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parmList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") &&
            !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // The item name is a contains match: both sides get '%'.
                parmList.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") &&
            !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parmList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") &&
            !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                parmList.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") &&
            !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                parmList.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }

            // Must give the same value GetSqlString read, or the indexed parameter names will not
            // line up with the clause.
            string mSel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") &&
            !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (mSel == "1")
                {
                    // For "01;02" this adds @item_clsno = "01;02", @item_clsno0 = "01%" and
                    // @item_clsno1 = "02%". Index k matches i in GetSqlString because both split
                    // the same trimmed text on ';'.
                    parmList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                    string[] clsArray = conditions["item_clsno"].ToObject<string>().Trim().Split(';');
                    for (int k = 0; k < clsArray.Length; k++)
                    {
                        parmList.Add(new SqlParameter("@item_clsno" + k, clsArray[k] + "%"));
                    }
                }
                else
                {
                    parmList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_brand") &&
            !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Same three-way choice as in GetSqlString: a list of prefixes, an exact value
                // when the setting is "1", or one prefix.
                var brandType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (mSel == "1")
                {
                    parmList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    string[] brandArray = conditions["item_brand"].ToObject<string>().Trim().Split(';');
                    for (int k = 0; k < brandArray.Length; k++)
                    {
                        parmList.Add(new SqlParameter("@item_brand" + k, brandArray[k] + "%"));
                    }
                }
                else if (brandType == "1")
                {
                    parmList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parmList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") &&
            !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {

                string supno = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is cut to the text between them
                // and sent without '%': "[S01]x" becomes "S01". "[]" gives an empty string. Any
                // other value is used as a prefix.
                if ((supno.IndexOf('[') == 0) && supno.Contains('[') && supno.Contains(']'))
                {
                    supno = supno.Substring(1, supno.IndexOf(']') - 1);
                    parmList.Add(new SqlParameter("@supcust_no", supno));
                }
                else
                {
                    parmList.Add(new SqlParameter("@supcust_no", supno + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") &&
            !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parmList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // The condition must be non-empty text that converts to a decimal; that decimal is
            // sent as the parameter value.
            if (conditions.ContainsKey("stock_less") &&
                !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) &&
                conditions["stock_less"].ToObject<decimal?>() is decimal stock_less)
            {
                parmList.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
            }
            if (conditions.ContainsKey("stock_more") &&
                !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) &&
                conditions["stock_more"].ToObject<decimal?>() is decimal stock_more)
            {
                parmList.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
            }
            if (conditions.ContainsKey("year_no") &&
            !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parmList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") &&
           !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is sent without '%', to match the '=' comparison in the clause.
                parmList.Add(new SqlParameter("@season_id",  conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") &&
           !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                parmList.Add(new SqlParameter("@online_year",  conditions["online_year"].ToObject<string>().Trim() + "%"));
            }

            // Called last, with the list already holding every standard parameter.
            FilterExactQueryFields(conditions, parmList);
            return parmList;
        }

        /// <summary>
        /// Default ordering uses branch_no, an alias of the outer SELECT.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
