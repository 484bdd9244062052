/*
 * Builds the SQL text and parameter list for a stock report over t_im_barcode_stock, joined to
 * item, barcode, colour, size, class, branch, supplier, brand and branch-price tables.
 * GetSqlString writes the SELECT, hides stock quantity and supplier name according to operator
 * rights and branch settings, then appends filter, branch-scope and price-data-right clauses.
 * GetParams supplies values for the @ placeholders those filters name. Both methods override
 * BaseReportAppService hooks and read the same condition keys, emptiness tests and
 * stock_quey_many_sel and brand_one_level_6bit settings, so placeholders and parameters appear
 * together. RptStockQueryBarcodeDTO carries item, barcode, colour, size and season fields named
 * like the query's columns.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using EVMETOR.ESHOP5.Domain.Bas.Implement;
    using EVMETOR.ESHOP5.Infrastructure.Repositories;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Entity;

    public partial class RptStockQueryBarcodeDTO : BaseReportDTO
    {

        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 货品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 款号
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 短码
        /// </summary>
        public string item_rem { get; set; }

        /// <summary>
        /// 卖场
        /// </summary>
        public string item_supcust { get; set; }

        /// <summary>
        /// 配货单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 自定义分类1
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 自定义分类2
        /// </summary>
        public string pro_code2 { get; set; }
        
        /// <summary>
        /// 自定义分类3
        /// </summary>
        public string pro_code3 { get; set; }
                
        /// <summary>
        /// 自定义分类4
        /// </summary>
        public string pro_code4 { get; set; }
  
        /// <summary>
        /// 自定义分类5
        /// </summary>
        public string pro_code5 { get; set; }
        
        /// <summary>
        /// 自定义分类6
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 色组代码
        /// </summary>
        public string color_id { get; set; }

        /// <summary>
        /// 规格号
        /// </summary>
        public string size_id { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        public string color_name { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string size_name { get; set; }

        /// <summary>
        /// 年份
        /// </summary>
        public string year_no { get; set; }

        /// <summary>
        /// 季节
        /// </summary>
        public string season_no { get; set; }

        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }
        
        /// <summary>
        /// 上新时间
        /// </summary>
        public string newprod_tiem { get; set; }
    }

    public partial class RptStockQueryBarcodeAppService : BaseReportAppService<RptStockQueryBarcodeDTO>
    {
        /// <summary>
        /// Settings instance used for the stock_quey_many_sel and brand_one_level_6bit reads; the
        /// Look_Franchise_Stock and Look_Other_Stock reads go through the base-class SysSettingSrv
        /// instead.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// Returns the whole query: the SELECT with one {0} slot for the supplier-name column, then
        /// a WHERE built from the conditions and the caller's operator, branch and area context.
        /// Filter values appear as @ placeholders that GetParams fills. Operator id, branch number
        /// and right flags are written directly into the text. The final string.Format puts
        /// sup.sup_name or the literal '****' into {0}.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, 
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlstr = "";
            bool IsSupplyVisible = false;
            //27423 商品报表--商品库存查询报表， 增加“卖场”为条件。卖场对应供应商的名称
            //验证门店机构下是否有供应商数据
            EVMETOR.ESHOP5.Domain.Bas.Implement.BranchService brch = new BranchService();
            // Supplier names are shown when the current branch is '0000' or the branch service
            // returns '1' for it. The || short-circuits, so the service is not called for '0000'.
            // In every other case the sup_name column becomes '****'.
            if (currentBranchNo == "0000" || brch.GetIsSupVisible(currentBranchNo) == "1")//若总部权限的用户，拥有
            {
                IsSupplyVisible = true;
            }
            
            //查询总部加盟店不查询库存
            StringBuilder sql = new StringBuilder();

            //27495门店端查看库存数量权限控制功能
            string doReport = "0";//库存数量
            string doOtherReport = "0";//其它库存数量权限
            // This local flag comes from isAreaLogin alone and only feeds the stock_qty CASE. The
            // Look_Other_Stock system setting read further down is a separate value that controls
            // branch scope.
            string Look_Other_Stock = "0";
            string operno = currentBranchNo;
            string oper = currentOperId;
            // In the stock_qty CASE, operator '1001' sees s.stock_qty. For other operators, when
            // this flag is '1', every row shows its quantity if doReport is '1' and 0 otherwise.
            // When the flag is '0', rows whose first four branch characters equal the current
            // branch follow doReport, and all other rows follow doOtherReport. Example: current
            // branch '0001', not area login, stock right only: a row at '000102' shows its
            // quantity, while a row at '0002' shows 0.
            if (isAreaLogin)
            {
                Look_Other_Stock = "1";
            }
            else
            {
                Look_Other_Stock = "0";
            }
            //操作员权限
            OperGrantService grantSrv = new Domain.Admin.Implement.OperGrantService();
            // The two rights become the strings '1' or '0' in doReport and doOtherReport, which
            // the SQL CASE compares as text.
            bool Stock_flag_Base = grantSrv.HasStockRight(oper);
            bool Other_Stock_flag_Base = grantSrv.HasOtherStockRight(oper);

            if(Stock_flag_Base)
            {
                //有库存权限
                doReport = "1";
            }
            if(Other_Stock_flag_Base)
            {
                doOtherReport = "1";
            }

            string noWholesale = "\n";
            if (this.SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0") == "0" )
            {
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    noWholesale = " AND info1.trade_type <> '8' ";
                }

                if (currentBranchTradeType == "8")
                {
                    noWholesale = string.Format(" AND info1.trade_type = '8' AND info1.branch_no='{0}' ", currentBranchNo);
                }
            }

            // Every join is LEFT, so no stock row is dropped for lack of barcode, colour, size,
            // price or supplier data. sale_price and in_price use the branch price unless it is
            // NULL or 0, and then fall back to the item price. bp matches on the first four
            // characters of the stock branch, so stock at '000101' is priced from branch '0000'.
            // nottax_amt for qty 10, cost 11.3 and purchase_tax 0.13 is 10*11.3/1.13 = 100.
            sql.Append(@" SELECT 
		s.branch_no branch_no,
        info.branch_name branch_name,
		i.item_clsno as item_clsno,
        c.item_clsname item_clsname,   
        i.item_no item_no,   
        i.item_subno item_subno,   
        i.item_name item_name,   i.item_picture,
		s.item_barcode,
		f.color_id,
		f.size_id,
		isnull(color.color_name,'') as color_name, 
        isnull(size.size_name,'') as size_name, 
		i.year_no,
		i.season_no,
		(select season_name from t_bd_season_code se where se.season_id = i.season_no ) as season_name,CONVERT(VARCHAR(15), i.newprod_tiem, 23) as newprod_tiem,
        i.unit_no unit_no,   
        (case isnull(bp.sale_price,0) when 0 then  i.sale_price else bp.sale_price end ) as sale_price,--零售价
       -- t_im_barcode_stock.stock_qty as stock_qty,--库存数量

 stock_qty = 
                        case when '" + oper + @"' <> '1001' then
                            case '" + Look_Other_Stock + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then
                            --库存数量(1001和操作员)             
                            case '" + doReport + @"'  when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                        
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then   
                            --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                 case when left(s.branch_no,4) = '" + operno + @"'
                                 then  case '" + doReport + @"'  when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                                 else   case '" + doOtherReport + @"' when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                                 end
                        
                            end
                        else s.stock_qty
                        end,
       
		bp.cost_price as cost_price,	--平均成本价
        s.stock_qty * bp.cost_price as stock_amt,--成本金额（成本价*库存数量）
        s.stock_qty * (case isnull(bp.sale_price,0) when 0 then  i.sale_price else bp.sale_price end ) as stock_sale,--售价金额（零售价*库存数量）
        nottax_amt = (s.stock_qty * bp.cost_price / (1+isnull(i.purchase_tax,0))),--不含税成本金额
        sale_amt_diff = s.stock_qty * ((case isnull(bp.sale_price,0) when 0 then  i.sale_price else bp.sale_price end ) - bp.cost_price),--进销差价金额



        (case isnull(bp.price,0) when 0 then  i.price else bp.price end ) as in_price,--进价
        s.stock_qty * (case isnull(bp.price,0) when 0 then  i.price else bp.price end ) as stock_in,--进价价金额（进价*库存数量）

        i.item_rem,
        i.item_supcust, 
        i.item_brand,
        b.item_brandname,
        i.fabric_no,
        i.item_size as item_size,   
		i.item_subname as item_subname,   
		i.product_area as product_area,		
		i.purchase_tax,
		i.purchase_spec,
        info.branch_clsno,
        branch_clsname = (select branch_clsname from t_bd_branch_area ba where ba.branch_clsno = info.branch_clsno),
		i.main_supcust,
		sup_name = {0}
FROM t_im_barcode_stock s
--INNER JOIN (select rtrim(ltrim(branch_no)) as branch_no,branch_header,trade_type,branch_clsno,branch_name from t_bd_branch_info where trade_type <> '5' ) info1 ON  s.branch_no like info1.branch_no+'%' " + noWholesale + @"
left join t_bd_item_barcode f ON s.item_no = f.item_no AND s.item_barcode = f.item_barcode
left join t_bd_color_code color on color.color_id = f.color_id
left join t_bd_size_code size on size.size_id = f.size_id
LEFT join t_bd_item_info i on s.item_no = i.item_no
left join t_bd_item_cls c ON i.item_clsno = c.item_clsno
left join t_bd_branch_info info ON s.branch_no = info.branch_no
		--t_im_branch_stock s 
left join t_bd_supcust_info sup ON sup.supcust_no = i.main_supcust AND sup.supcust_flag = 'S'
left join t_bd_item_brand b on b.item_brand = i.item_brand    
left join t_pc_branch_price bp on bp.item_no = s.item_no and bp.branch_no = left(s.branch_no,4)
");
            // The SELECT text is kept apart here. It is joined with the WHERE only in the final
            // Format.
            sqlstr = sql.ToString();


            #region begin 组合查询条件

            // A filter clause is added only when its key exists and its trimmed value is
            // non-empty. GetParams applies the same tests, so a clause here and its parameter
            // there come and go together. An absent key means no filter.
            var sqlCondition = new StringBuilder();
            
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The pattern comes from GetParams. Most text filters get a trailing '%' and act
                // as prefix matches, so branch '0001' matches '000101'. item_name gets '%' on both
                // sides.
                sqlCondition.Append(" AND s.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND ( s.item_no LIKE @item_no)");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND i.item_subno LIKE @item_subno");
            }

            //11672 库存查询报表，支持多条件查询（分类，品牌）
            string stock_quey_many_sel = this.sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // With stock_quey_many_sel '1', the value is split on ';' into one LIKE per piece,
                // joined by OR. Example: '01;03' gives ( i.item_clsno like @item_clsno_0 or
                // i.item_clsno like @item_clsno_1 ), and GetParams binds '01%' and '03%'. An empty
                // piece, as from a trailing ';', binds '%' and matches any non-null class.
                if (stock_quey_many_sel == "1")
                {
                    string item_clsnos = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] temp = item_clsnos.Split(';');
                    string temp_sql = "";
                    if (temp != null && temp.Length > 0)
                    {
                        for (int k = 0; k < temp.Length; k++)
                        {
                            if (k == 0)
                            {
                                temp_sql += " i.item_clsno like @item_clsno_" + k;
                            }
                            else
                            {
                                temp_sql += "  or i.item_clsno like @item_clsno_" + k; 
                            }
                        }
                    }
                    sqlCondition.Append(" AND ( " + temp_sql + ") ");
                }
                else
                {
                    sqlCondition.Append(" AND i.item_clsno LIKE @item_clsno");
                }
            }


            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //11672 库存查询报表，支持多条件查询（分类，品牌）
                string brand_one_level_6bit = this.sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                // Brand uses a fixed order: the multi-select OR list first, then an exact '=' when
                // brand_one_level_6bit is '1', and otherwise a prefix LIKE. GetParams checks in
                // the same order so that each pattern is bound with or without '%' to suit the
                // chosen clause.
                if (stock_quey_many_sel == "1")
                {
                    string item_brands = conditions["item_brand"].ToObject<string>().Trim();
                    string[] temp = item_brands.Split(';');
                    string temp_sql = "";
                    if (temp != null && temp.Length > 0)
                    {
                        for (int k = 0; k < temp.Length; k++)
                        {
                            if (k == 0)
                            {
                                temp_sql += " i.item_brand like @item_brand_" + k;
                            }
                            else
                            {
                                temp_sql += "  or i.item_brand like @item_brand_" + k; 
                            }
                        }
                    }
                    sqlCondition.Append(" AND ( " + temp_sql + ") ");
                }
                else if (brand_one_level_6bit == "1")
                {
                    sqlCondition.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    sqlCondition.Append(" AND i.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Filters on main_supcust, the column the supplier join also uses. GetParams binds
                // either an exact bracketed code or a prefix pattern.
                sqlCondition.Append(" AND i.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND i.item_rem LIKE @item_rem");
            }
            if (conditions.ContainsKey("item_name") &&
                !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND i.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_supcust") && 
                !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND i.item_supcust LIKE @item_supcust");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL compares a missing branch class as '', so such rows fail any pattern that
                // needs leading characters.
                sqlCondition.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }

            // The raw value is tested without Trim and then converted to decimal?. The clause is
            // added only when the conversion yields a value, which matches the test in GetParams.
            // Both bounds are strict: stock_less 5 keeps quantities below 5, and stock_more 5
            // keeps quantities above 5.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stockLess = conditions["stock_less"].ToObject<decimal?>();
                if (stockLess.HasValue)
                {
                    sqlCondition.Append(" AND s.stock_qty < @stock_less");
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stockMore = conditions["stock_more"].ToObject<decimal?>();
                if (stockMore.HasValue)
                {
                    sqlCondition.Append(" AND s.stock_qty > @stock_more");
                }
            }
            // When true, only rows with zero quantity are removed; negative quantities remain.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {

                sqlCondition.Append(" AND s.stock_qty <> 0");
            }
            // Only an explicit false hides rows whose branch price has sale_flag 2. A NULL
            // sale_flag counts as 0 and stays. An absent key or true adds no clause.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                sqlCondition.Append(" AND isnull(bp.sale_flag,0) <> 2");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND  (s.item_barcode like @item_barcode)");
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                // Colour and size are matched with '=' on the trimmed value, not with LIKE.
                sqlCondition.Append(" AND  (f.color_id = @color_id)");
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND  (f.size_id = @size_id)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND  (i.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND  (i.season_no = @season_id)");
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Compares the yyyy-mm-dd text of newprod_tiem (style 23) with a prefix pattern,
                // so a year or a year-month prefix narrows by that part.
                sqlCondition.Append(" AND CONVERT(VARCHAR(15), i.newprod_tiem, 23) like @online_year ");
            }

            //权限控制
            bool isSuperGrant = this._grantSrv.SuperGrant_flag(currentOperId);
            // Read from system settings. It is separate from the local Look_Other_Stock string
            // built from isAreaLogin.
            bool LookOtherStock = this.SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";
            // Operator '1001' and super-grant operators get no branch restriction. For everyone
            // else, scope depends on area login, branch '0000', whether the branch heads others,
            // and the Look_Other_Stock setting. Because info is LEFT JOINed, any predicate on info
            // here also removes stock rows that have no branch record.
            if (currentOperId != "1001" && !isSuperGrant)
            {
                // The returned text is placed inside IN(...) unchanged, and only in the area-login
                // case without the setting.
                string executeGrantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    if (!LookOtherStock)
                    {
                        // Area users without the setting see only branches whose four-character
                        // prefix is in the grant list. With or without the setting, rows are
                        // limited to header '0000' and trade_type other than '1'.
                        sqlCondition.Append(" AND left(info.branch_no,4) IN(" + executeGrantBranchNo + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else                      
                    {
                        sqlCondition.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                    
                }
                else if (currentBranchNo == "0000")
                {
                    sqlCondition.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    // A branch that heads others sees stock whose first four characters are a
                    // branch it heads, or the branch itself when its own trade_type is '1'.
                    sqlCondition.Append(" and left(info.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                }
                else
                {

                    // With the setting on, a branch whose own header is '0000' sees non-'0000'
                    // branches with trade_type other than '1'. Any branch with the setting on also
                    // sees branches that share its header with trade_type other than '1'. With the
                    // setting off, the branch sees only branch numbers that start with its own, so
                    // '0001' sees '000101'.
                    if (LookOtherStock)
                    {
                        sqlCondition.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "') and left(info.branch_no,4)!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                    }
                    else
                    {
                        sqlCondition.Append(" and info.branch_no like '" + currentBranchNo + "%' ");
                    }

                }
            }
            #endregion

            #region 价格权限控制

            string roleTypeValue = null;
            DataRightType datarightType = default(DataRightType);
            bool usePriceAuthorization = UsePriceDataAuthorization();
            // CheckDataGrant runs whether or not price authorization is on. Its out values are
            // used only inside the block below.
            bool hasDataGrant = CheckDataGrant(currentOperId, out datarightType, out roleTypeValue);
            if (usePriceAuthorization)
            {
                if (hasDataGrant)
                {
                    // roleTypeValue is inserted into IN(...) as raw text, twice through {0} in the
                    // prefix form, so it has to be a ready SQL list. With brand_one_level_6bit '1'
                    // the brand must be in the list exactly.
                    if (datarightType == DataRightType.OnLyBrand)
                    {
                        string brand_one_level_6bit = this.sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            sqlCondition.AppendFormat(" AND (b.item_brand IN({0})) ", roleTypeValue);
                        }
                        else
                        {
                            // Without the one-level setting, a brand passes when its first two or
                            // its first one character is in the list; for example, a list holding
                            // '01' admits brand '0105'.
                            sqlCondition.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ",
                                roleTypeValue);
                        }
                    }
                    else if (datarightType == DataRightType.OnlyItemClass)
                    {
                        // Class rights use the same one- or two-character prefix test on
                        // c.item_clsno. Any other DataRightType adds no clause.
                        sqlCondition.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", roleTypeValue);
                    }
                }
                else
                {
                    // With price authorization on and no data grant, this always-false test makes
                    // the report return no rows.
                    sqlCondition.Append(" AND 1=2");
                }
            }

            #endregion

            // 1=1 lets every collected clause begin with AND. The item_stock test applies to every
            // query and also removes stock rows with no item record, since the LEFT JOIN leaves
            // i.item_stock NULL there.
            string conditionSql = string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", sqlCondition.ToString());

            // The supplier column is decided only here. The {0} in the SELECT's sup_name becomes
            // either sup.sup_name or the constant '****'.
            string result = string.Format(sqlstr + conditionSql, IsSupplyVisible ? "sup.sup_name" : "'****'");

            return result;
        }

        /// <summary>
        /// Returns true when t_bd_supcust_info holds at least one row with the given supplier
        /// number and flag, both passed as bound parameters. A query that returns zero rows gives
        /// false.
        /// </summary>
        private bool checkSupplyNo(string supcust_no,string supcust_flag)
        {
            var dbContext = new EvmetorRepository();
            string sqlstr = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> result = dbContext.Database.SqlQuery<t_bd_supcust_info>(sqlstr,
                 new SqlParameter("@supcust_no",supcust_no),
                 new SqlParameter("@supcust_flag",supcust_flag)).ToList();
            if (result.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds parameters for the placeholders GetSqlString emits, using the same key tests and
        /// settings; time is not read. The prefix and contains patterns are made here, so changing
        /// a filter means editing both methods. FilterExactQueryFields runs last, over the complete
        /// list.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {

                // A trailing '%' makes this a prefix match: '0001' becomes '0001%'.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") &&
               !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Item name is a contains match: 'coat' becomes '%coat%'.
                sqlParams.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") &&
               !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }

            //11672 库存查询报表，支持多条件查询（分类，品牌）
            string stock_quey_many_sel = this.sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_quey_many_sel == "1")
                {
                    // Each ';' piece k becomes @item_clsno_k with '%' appended. The split and
                    // numbering match GetSqlString, so '01;03' yields @item_clsno_0 = '01%' and
                    // @item_clsno_1 = '03%'. Pieces are not trimmed, so '01; 03' binds ' 03%'.
                    sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                    string[] clsnos = conditions["item_clsno"].ToObject<string>().Trim().Split(';');
                    for (int k = 0; k < clsnos.Length; k++)
                    {
                        sqlParams.Add(new SqlParameter("@item_clsno_" + k, clsnos[k] + "%"));
                    }
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));//无限多级
                }
            }

            //BR查询
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //11672 库存查询报表，支持多条件查询（分类，品牌）
                string brand_one_level_6bit = this.sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                if (stock_quey_many_sel == "1")
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    string[] brands = conditions["item_brand"].ToObject<string>().Trim().Split(';');
                    for (int k = 0; k < brands.Length; k++)
                    {
                        // Same numbering as the brand OR list in GetSqlString: the piece at index
                        // k fills @item_brand_k.
                        sqlParams.Add(new SqlParameter("@item_brand_" + k, brands[k] + "%"));
                    }
                }
                else if (brand_one_level_6bit == "1")
                {
                    // Must pair with the '=' clause that GetSqlString chooses under the same
                    // setting.
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));  // 不用like
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));//无限多级
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string str = conditions["supcust_no"].ToObject<string>().Trim();
                // 判断是否为[有效状态]查询
                if (str.IndexOf('[') == 0 && str.Contains('[') && str.Contains(']'))
                {
                    // A value that starts with '[' and contains ']' is cut to the text between the
                    // first '[' and the first ']', and bound without '%', so LIKE works as an
                    // exact match: '[S01] Name' becomes 'S01'. Any other value becomes a prefix
                    // pattern.
                    str = str.Substring(1, str.IndexOf(']') - 1);
                    sqlParams.Add(new SqlParameter("@supcust_no", str));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@supcust_no", str + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stockLess = conditions["stock_less"].ToObject<decimal?>();
                if (stockLess.HasValue)
                {
                    // Uses the same emptiness test and conversion as GetSqlString, so this
                    // parameter exists exactly when the stock_qty < clause does.
                    sqlParams.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stockMore = conditions["stock_more"].ToObject<decimal?>();
                if (stockMore.HasValue)
                {
                    sqlParams.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("item_barcode") &&
               !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") &&
               !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                // Colour and size bind the trimmed value unchanged, for the '=' clauses.
                sqlParams.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") &&
               !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") &&
                !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") &&
                !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") &&
                !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }

            // Runs after every filter parameter has been added, so it works on the complete list.
            FilterExactQueryFields(conditions, sqlParams);
            return sqlParams;
        }
        
    }
}
