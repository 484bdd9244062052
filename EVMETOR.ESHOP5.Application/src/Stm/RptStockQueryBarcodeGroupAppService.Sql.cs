/*
 * Builds the SQL and the matching parameter list for a stock report that adds up barcode-level
 * stock across branches into one row per barcode and item. GetSqlString first writes an inner
 * SELECT over t_im_barcode_stock joined to item, barcode, colour, size, class, branch, supplier,
 * brand and branch-price tables. It then adds a filter clause for each non-blank condition, plus
 * branch-visibility and data-right restrictions, and wraps the result in a GROUP BY query.
 * GetParams tests the same condition keys and settings and adds one SqlParameter for each @
 * placeholder the SQL uses, so the two methods have to change together. GetSumSqlString gives the
 * total columns, which refer to aliases produced by the grouped query.
 */
using Newtonsoft.Json.Linq;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using EVMETOR.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存查询报表按条码分组
    /// 添加时间：2017年8月2日15:00:59
    /// </summary>
    public partial class RptStockQueryBarcodeGroupAppService : BaseReportAppService<RptStockQueryBarcodeGroupDTO>
    {

        #region 属性

        /// <summary>
        /// Settings source for the "stock_quey_many_sel" and "brand_one_level_6bit" switches. Both
        /// GetSqlString and GetParams read these switches, and both must see the same values for
        /// placeholders and parameters to line up.
        /// </summary>
        private ISysSettingService _sysSetSrv = new SysSettingService();

        #endregion

        /// <summary>
        /// Returns the grouped SELECT text. User-entered filters become @ placeholders, which
        /// GetParams fills. The operator id, the branch numbers and the stock-right flags are
        /// written into the text as quoted literals. The "{0}" in the inner select is swapped for
        /// the supplier-name expression before the outer wrap is applied.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            //查询的sql格式用来分组查询
            string sqlpre = "";


            // Decides whether sup_name shows sup.sup_name or the literal '****'. It becomes true
            // for branch "0000", or when the branch service returns "1" for the current branch.
            bool bFinher = false;//不为总公司   

            var bsrv = new BranchService();

            // The literal test comes first, so for "0000" the || short-circuits and the branch
            // service is not called.
            if (currentBranchNo == "0000" ||bsrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                bFinher = true;              
            }

            // Holds only the fixed inner SELECT. Filter clauses are collected in a separate
            // builder and appended after it.
            StringBuilder builder = new StringBuilder();

            //库存数量权限
            string Hqjc_stock = "0";
            //其它库存数量权限
            string Hqother_stock = "0";

            //是否区域登录
            string HqareaLogin = "0";                   // "0" 总部或自营店用户 "1" 区域机构用户

            //当前机构编号
            string Hqbranch_no = currentBranchNo;

            //当前操作员Id
            string HqoperId = currentOperId;

            // These flags are spliced into the CASE expressions as quoted text, so they must stay
            // exactly "0" or "1". Any other value matches no WHEN branch, and the CASE then yields
            // NULL.
            HqareaLogin = isAreaLogin ? "1" : "0";

            var mngrSrv = new OperGrantService();

            // In the non-area case, HasStockRight controls the quantity of rows under the
            // operator's own branch prefix and HasOtherStockRight controls all other rows. For
            // area logins only HasStockRight is used.
            var hasStock = mngrSrv.HasStockRight(HqoperId);
            var hasOtherStock = mngrSrv.HasOtherStockRight(HqoperId);

            if (hasStock)
            {
                Hqjc_stock = "1";
            }

            if (hasOtherStock)
            {
                Hqother_stock = "1";
            }           

            // One row per branch-and-barcode stock record. For any operator other than '1001',
            // stock_qty is masked: rows the operator lacks the matching right for show 0.
            // all_stock_qty always keeps the real quantity for the averages in the outer query.
            // Sale and in prices use the branch price when it is neither NULL nor 0, otherwise the
            // item price. For example, bp.sale_price NULL with i.sale_price 59 gives 59. The
            // branch-price join uses the first four characters of s.branch_no, so a sub-branch
            // like "010101" prices with row "0101".
            builder.Append(@" SELECT 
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

 stock_qty = 
                        case when '" + HqoperId + @"' <> '1001' then
                            case '" + HqareaLogin + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then
                            --库存数量(1001和操作员)             
                            case '" + Hqjc_stock + @"'  when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                        
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then   
                            --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                 case when left(s.branch_no,4) = '" + Hqbranch_no + @"'
                                 then  case '" + Hqjc_stock + @"'  when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                                 else   case '" + Hqother_stock + @"' when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                                 end
                        
                            end
                        else s.stock_qty
                        end,
       
		s.stock_qty as all_stock_qty,
		bp.cost_price as cost_price,	--平均成本价
        s.stock_qty * bp.cost_price as stock_amt,--成本金额（成本价*库存数量）
        s.stock_qty * (case isnull(bp.sale_price,0) when 0 then  i.sale_price else bp.sale_price end ) as stock_sale,--售价金额（零售价*库存数量）
        nottax_amt = (s.stock_qty * bp.cost_price / 1.17),--不含税成本金额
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
          inner join t_bd_item_barcode f on s.item_barcode = f.item_barcode and s.item_no = f.item_no
          inner join t_bd_item_info i on i.item_no = s.item_no  
          left join t_bd_color_code color on color.color_id = f.color_id
          left join t_bd_size_code size on size.size_id = f.size_id
          left join t_bd_item_cls c on i.item_clsno =c.item_clsno
  	      left join	t_bd_branch_info info on info.branch_no=s.branch_no
	      left join t_bd_supcust_info sup ON sup.supcust_no = i.main_supcust AND sup.supcust_flag = 'S'
	    left join t_bd_item_brand b on b.item_brand = i.item_brand    
	    left join t_pc_branch_price bp on (bp.item_no = s.item_no and bp.branch_no = left(s.branch_no,4)) 
    WHERE 1=1");


            // string.Format later runs over this text plus every appended clause. No condition
            // text may therefore contain a literal brace, or the format call throws.
            sqlpre = builder.ToString();
            // Every clause appended here begins with AND. That lets it chain onto "WHERE 1=1", so
            // any mix of filters, including none, gives valid SQL.
            StringBuilder sbCondition = new StringBuilder();

          
          

            //机构编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams adds a trailing %, so this is a prefix match: "01" matches branches
                // "01", "0101", "010203".
                sbCondition.Append(" AND s.branch_no LIKE @branch_no");
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Prefix match as well; GetParams appends % to the item number.
                sbCondition.Append(" AND ( s.item_no LIKE @item_no )");
            }

            //商品货号
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // Prefix match on the item subnumber, with % appended in GetParams.
                sbCondition.Append(" AND i.item_subno LIKE @item_subno");
            }

            //单号多选
            var More_Sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            #region  商品类别
             
            // When the multi-select setting is "1", the value is split on ';' and each piece
            // becomes an OR-ed LIKE on @item_clsno_0, @item_clsno_1 and so on. These are the names
            // GetParams builds from the same split. For example, "01;03" gives "( i.item_clsno
            // like @item_clsno_0 or i.item_clsno like @item_clsno_1)", bound to "01%" and "03%".
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {

                if (More_Sel == "1")
                {
                    var item_clsnos = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] arry_clsnos = item_clsnos.Split(new char[] { ';' });

                    string con_clsnos = "";
                    if (arry_clsnos != null && arry_clsnos.Length > 0)
                    {
                        for (var i = 0; i < arry_clsnos.Length; i++)
                        {
                            // The first piece has no leading "or", so the group starts with a bare
                            // LIKE.
                            if (i == 0)
                            {
                                con_clsnos += " i.item_clsno like @item_clsno_" + i;
                            }
                            else
                            {
                                con_clsnos += "  or i.item_clsno like @item_clsno_" + i;
                            }


                        }
                    }
                    // The parentheses stop the OR chain from binding with the surrounding AND
                    // clauses.
                    sbCondition.Append(" AND ( " + con_clsnos + ") ");
                }
                else
                { 
                    // Single-value mode uses one prefix LIKE; GetParams appends %.
                    sbCondition.Append(" AND i.item_clsno LIKE @item_clsno");
                }
        }

            #endregion

            #region 品牌

            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                        {
                           // Multi-select wins over the brand-level setting. Only in single-value
                           // mode does "1" turn the brand filter into exact equality. GetParams
                           // checks in the same order so that the % suffix agrees with the
                           // operator.
                           var brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (More_Sel == "1")
                {
                    var item_brands = conditions["item_brand"].ToObject<string>().Trim();

                    string[] arry_brands = item_brands.Split(new char[] { ';' });

                    string con_brands = "";
                    if (arry_brands != null && arry_brands.Length > 0)
                    {
                        for (var i = 0; i < arry_brands.Length; i++)
                        {
                            if (i == 0)
                            {
                                // Placeholder suffixes use the split index i, which matches the
                                // loop in GetParams.
                                con_brands += " i.item_brand like @item_brand_" + i;
                            }
                            else
                            {
                                con_brands += "  or i.item_brand like @item_brand_" + i;
                            }


                        }
                    }

                    // Wrapped in parentheses for the same reason as the class filter.
                    sbCondition.Append(" AND ( " + con_brands + ") ");
                }
                else if (brand_one_level == "1")
                {
                    // Exact match; GetParams binds the trimmed value with no wildcard.
                    sbCondition.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    sbCondition.Append(" AND i.item_brand LIKE @item_brand");
                }
                           
               
            }

            #endregion

            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The bound value is either the bracketed code without wildcards, which acts as
                // equality under LIKE, or a prefix pattern.
                sbCondition.Append(" AND i.main_supcust LIKE @supcust_no");
            }

            //商品助记符
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                // Prefix match on the mnemonic.
                sbCondition.Append(" AND i.item_rem LIKE @item_rem");
            }

            //商品名称
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Contains match: GetParams puts % on both sides of the item name.
                sbCondition.Append(" AND i.item_name LIKE @item_name");
            }

            //货号（供应商货号）
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                // Prefix match on the supplier's item number.
                sbCondition.Append(" AND i.item_supcust LIKE @item_supcust");
            }

            //机构片区编号
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL turns a missing branch area into an empty string, so those rows can still
                // be compared instead of being dropped by a NULL.
                sbCondition.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }         
            
          

            //库存数量下限
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                // The string check rejects a missing or empty value, and the conversion must give
                // a non-null decimal. GetParams repeats both checks, so @stock_less exists exactly
                // when this clause does.
                var stock_less = conditions["stock_less"].ToObject<decimal?>();
                if (stock_less != null)
                {
                    // Strictly below the bound, and tested on the real s.stock_qty rather than the
                    // masked quantity. Rows shown as 0 are therefore still filtered by their
                    // actual stock.
                    sbCondition.Append(" AND s.stock_qty < @stock_less");
                }
            }

            //库存数量上限
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                var stock_more = conditions["stock_more"].ToObject<decimal?>();
                if (stock_more != null)
                {
                    // Strictly above the bound, again on the real quantity. With stock_less 10 and
                    // stock_more 2, quantities 3 to 9 (whole units) remain.
                    sbCondition.Append(" AND s.stock_qty > @stock_more");
                }
            }

            //只显示有效库存（库存数量<>0的记录）
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                // Tests the real quantity, so a hidden non-zero row stays in the result and shows
                // 0.
                sbCondition.Append(" AND s.stock_qty <> 0");
            }

            //不显示淘汰品
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                // Added only when obsolete_item is false. It drops rows whose branch-price
                // sale_flag is 2. Items with no branch-price row count as 0 and are kept.
                sbCondition.Append(" AND isnull(bp.sale_flag,0) <> 2");
            }
            
            //条码号
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // Prefix match on the barcode.
                sbCondition.Append(" AND  (s.item_barcode like @item_barcode)");
            }

            //颜色编码
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                // Exact colour match; GetParams binds the value with no wildcard.
                sbCondition.Append(" AND  (f.color_id = @color_id)");
            }

            //尺码编码
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                // Exact size match.
                sbCondition.Append(" AND  (f.size_id = @size_id)");
            }

            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the year text.
                sbCondition.Append(" AND  (i.year_no like @year_no)");
            }

            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Exact season match.
                sbCondition.Append(" AND  (i.season_no = @season_id)");
            }

            //上市年月
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Style 23 renders the date as yyyy-mm-dd text, so a year or year-and-month prefix
                // (with % added in GetParams) selects items launched in that period.
                sbCondition.Append(" AND CONVERT(VARCHAR(15), i.newprod_tiem, 23) like @online_year ");
            }

            // For operator '1001' or a super-grant operator, the whole visibility block below is
            // skipped, and rows of every branch are returned.
            bool isSupperGrant = _grantSrv.SuperGrant_flag(currentOperId);         //比较优化
            // When this setting is "1", area logins drop their granted-branch restriction, and
            // plain branches get the wider sibling view below.
            bool lookOtherStock = base.SysSettingSrv.GetSystemValByVarId(SysVarEnum.Look_Other_Stock.ToString(), "0") == "1";

            if (currentOperId != "1001" && !isSupperGrant)
            {
                // The returned text is placed as-is inside IN(...), so it must form a valid SQL
                // value list, or the query fails to parse.
                string authBranchNosStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);


                //库存内用户登录情况下：
                //①商品库存查询无“查看他店库存”权限的，应只能查询本机构及下属机构的商品库存；
                //②商品库存查询有“查看他店库存”权限的，应只能查询本机构、本机构下属机构及所有总部商品库存[树状结构];
                //③有“查看他店库存”权限时，库存数量检索条件，增加是否同时查看“相关联机构[虚拟店]”库存选项，不选择时只显示选定机构库存
                if (isAreaLogin)
                {
                    //区域机构（可查询本区域所属机构和0000机构的库存数据）
                    //①区域经理登录后商品库存查询时，下级机构的查询数据范围中，应增加展示0000机构的库存数据[普通门店和自营店均显示]；
                    //②“查看总部库存”不选时，区域经理登录后库存商品查询机构不包含自营区域（前台无这个概念）的机构模式

                    if (!lookOtherStock)
                    {
                        // Area login without the setting: rows must belong to a granted
                        // four-character branch prefix, to a branch whose header is '0000', and to
                        // a trade_type other than '1'.
                        sbCondition.Append(" AND left(info.branch_no,4) IN(" + authBranchNosStr + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {

                        // With the setting on, only the header and trade_type tests remain.
                        sbCondition.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                }
                else
                {
                    if (currentBranchNo == "0000") //总部
                    {
                        // Branch "0000" outside an area login sees every branch headed by '0000'
                        // except trade_type '1'.
                        sbCondition.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                    else if (IsBranchHeader(currentBranchNo)) //区域机构
                    {
                        //普通机构
                        sbCondition.Append(" and left(info.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                    }
                    else if (lookOtherStock)
                    {
                        // A non-header branch with the setting sees all non-type-'1' branches
                        // sharing its own header. If that header is '0000', it also sees every
                        // non-type-'1' branch whose prefix is not '0000'.
                        sbCondition.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "') and left(info.branch_no,4)!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                    }
                    else
                    {
                        // Otherwise visibility is a prefix match on the branch number: "0101" sees
                        // "0101" and "010102".
                        sbCondition.Append(" and info.branch_no like '" + currentBranchNo + "%' ");
                    }
                }

                
            }

            // Data-right clauses are added only when this returns true. CheckDataGrant is called
            // either way and supplies the right type and the code list.
            var priceUseDataAuth = UsePriceDataAuthorization();

            DataRightType dataType;
            string dataRightCode;
            // dataRightCode is inserted into IN(...) as-is through AppendFormat, so it has to be a
            // SQL value list.
            bool result = CheckDataGrant(currentOperId, out dataType, out dataRightCode);
            if (priceUseDataAuth)
            {
                //品牌
                if (dataType == DataRightType.Brand && result)
                {
                    var brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                    if (brand_one_level == "1")
                    {
                        // With the one-level brand setting, the brand code itself must appear in
                        // the granted list.
                        sbCondition.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightCode);
                    }
                    else
                    {
                        // Otherwise a brand passes if its first two or first one characters appear
                        // in the list. For example, a granted code 'A' admits brands 'A1' and
                        // 'A23'.
                        sbCondition.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightCode);
                    }
                }
                //大类
                else if (dataType == DataRightType.ItemClass &&result)
                {
                    // Same one-or-two-character prefix rule, applied to the item class code.
                    sbCondition.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", dataRightCode);
                }
                else if (!result)
                {
                    // A failed grant check yields no rows instead of unrestricted rows. A passing
                    // check of any other right type adds no clause.
                    sbCondition.Append(" AND 1=2");
                }
            }


            //加入查询的sql优化查询速度
            string sqlstr = sqlpre + sbCondition.ToString();

            //运算字段的中间值
            sqlstr = string.Format(sqlstr, bFinher ? "sup.sup_name" : "'****'");

            //按条码分组汇总
            sqlstr = @"SELECT  T.item_clsno ,T.item_clsname ,T.item_no ,T.item_subno ,T.item_name ,
                                T.item_picture ,T.item_barcode ,T.color_id ,T.size_id ,T.color_name ,T.size_name ,
                                T.newprod_tiem,T.year_no ,T.season_no ,T.season_name ,T.unit_no ,
                                SUM(stock_qty) AS stock_qty ,
                                (case when SUM(all_stock_qty) = 0 then 0 else SUM(stock_amt)/SUM(all_stock_qty) end) AS cost_price ,
                                (case when SUM(all_stock_qty) = 0 then 0 else SUM(stock_sale)/SUM(all_stock_qty) end) AS sale_price ,
                                (case when SUM(all_stock_qty) = 0 then 0 else SUM(stock_in)/SUM(all_stock_qty) end) AS in_price ,
                                SUM(stock_amt) AS stock_amt ,
                                SUM(stock_sale) AS stock_sale ,
                                SUM(stock_in) AS stock_in ,
                                SUM(nottax_amt) AS nottax_amt ,
                                SUM(sale_amt_diff) AS sale_amt_diff ,
                                T.item_rem ,T.item_supcust ,T.item_brand ,T.item_brandname ,T.fabric_no ,T.item_size ,
                                T.item_subname ,T.product_area ,T.purchase_tax ,T.purchase_spec ,T.main_supcust ,T.sup_name
                        FROM    (" + sqlstr + @") T
                        GROUP BY T.item_clsno ,T.item_clsname ,T.item_no ,T.item_subno ,T.item_name ,
                                T.item_picture ,T.item_barcode ,T.color_id ,T.size_id ,T.color_name ,T.size_name ,
                                T.newprod_tiem,T.year_no ,T.season_no ,T.season_name ,T.unit_no ,
                                --T.sale_price ,T.in_price ,
                                --T.cost_price ,
                                T.item_rem ,T.item_supcust ,T.item_brand ,T.item_brandname ,T.fabric_no ,T.item_size ,
                                T.item_subname ,T.product_area ,T.purchase_tax ,T.purchase_spec ,T.main_supcust ,T.sup_name";

            // The outer query groups by barcode and item attributes only, so stock from all
            // visible branches collapses into one row. The prices become weighted averages over the
            // unmasked quantity (all_stock_qty), and a zero total gives 0 rather than a division
            // error. Example: 10 units at cost 20 plus
            // 30 units at cost 24 gives (200 + 720) / 40 = 23. sup_name is in the GROUP BY, but a
            // masked '****' is the same on every row, so it does not split groups.
            return sqlstr;


        }

        /// <summary>
        /// Totals over the grouped result. Only additive columns are summed; the averaged prices
        /// are left out because adding averages gives no meaningful figure.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The stock_qty total adds the visible, masked quantities. The amount totals were
            // computed from the real s.stock_qty, so they include stock shown as 0.
            return " SUM(stock_qty) AS stock_qty,"
                 + "SUM(stock_amt) AS stock_amt,"
                 + "SUM(stock_sale) AS stock_sale,"
                 + "SUM(stock_in) AS stock_in,"
                 + "SUM(nottax_amt) AS nottax_amt,"
                 + "SUM(sale_amt_diff) AS sale_amt_diff ";
        }


        /// <summary>
        /// 获取查询参数
        /// </summary>
        /// <returns>查询参数</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each placeholder GetSqlString writes needs a parameter here under the same test. A
            // missing one makes SQL Server reject the query as an undeclared variable.
            List<SqlParameter> para = new List<SqlParameter>();

            ///机构编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the branch filter a prefix match.
                para.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //商品名称
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // % on both sides turns the name filter into a contains match.
                para.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            //商品货号
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            //商品助记符
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }

            //货号（供应商货号）
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            //单号多选
            var More_Sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                 if (More_Sel == "1")
                {
                    // This mirrors GetSqlString's branch choice on the same setting.
                    para.Add(new SqlParameter("@item_clsno",  conditions["item_clsno"].ToObject<string>().Trim() ));
                    string[] arry_clsnos = conditions["item_clsno"].ToObject<string>().Trim().Split(new char[] { ';' });
                    for (var i = 0; i < arry_clsnos.Length; i++)
                    {
                        // The name index i comes from the same ';' split as GetSqlString, so
                        // "01;03" binds @item_clsno_0 = "01%" and @item_clsno_1 = "03%".
                        para.Add(new SqlParameter("@item_clsno_" + i, arry_clsnos[i] + "%"));
                    }
                }
                 else
                 {
                     para.Add(new SqlParameter("@item_clsno",  conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                 }
            }


            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
				var brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                // Same precedence as GetSqlString: multi-select first, then the one-level setting,
                // then prefix.
                if (More_Sel == "1")
                {

                    para.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    string[] arry_brands = conditions["item_brand"].ToObject<string>().Trim().Split(new char[] { ';' });
                    for (var i = 0; i < arry_brands.Length; i++)
                    {
                        // Each piece gets % so every brand in the list is a prefix match.
                        para.Add(new SqlParameter("@item_brand_" + i, arry_brands[i] + "%"));
                    }
                }
				else if (brand_one_level == "1")
				{
					// No wildcard, to pair with the "=" comparison.
					para.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
				}
				else 
                {
                    // Prefix value for the LIKE comparison.
                    para.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var str =conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' binds only the text between them,
                // with no wildcard. Any other value becomes a prefix pattern.
                if (str.IndexOf('[') == 0 && str.Contains('[') && str.Contains(']'))
                {
                    // For "[S01]xyz", IndexOf(']') is 4, so Substring(1, 3) yields "S01".
                    str = str.Substring(1, str.IndexOf(']') - 1);
                    para.Add(new SqlParameter("@supcust_no", str));
                }
                else
                {
                    para.Add(new SqlParameter("@supcust_no", str + "%"));
                }
            }

            //机构片区编号
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Prefix pattern for the branch-area filter.
                para.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }         
            

            //库存数量下限
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                var stock_less = conditions["stock_less"].ToObject<decimal?>();
                if (stock_less != null)
                {
                    // The value is converted again, and it equals the non-null stock_less checked
                    // above.
                    para.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }

            //库存数量上限
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                var stock_more = conditions["stock_more"].ToObject<decimal?>();
                if (stock_more != null)
                {
                    // Mirrors the lower bound for the strict ">" comparison.
                    para.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }

            //条码号
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // Prefix pattern for the barcode.
                para.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            //颜色编码
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                // Colour and size bind exact values, matching their "=" clauses.
                para.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }

            //尺码编码
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }

            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // Prefix pattern for the year.
                para.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Exact season value for the "=" clause.
                para.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            //上市年月
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // The trailing % lets a partial date text match by prefix.
                para.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }

            // Runs after every condition parameter has been added, so it sees the complete list.
            this.FilterExactQueryFields(conditions, para);

            return para;
        }


    }


}
