/*
 * Builds the SQL text and parameters for an item report with one row per barcode, and exports the
 * queried rows to Excel. Each row carries item master data, branch price overrides, lookup names
 * and stock summed per branch prefix. GetSqlString builds the SELECT and FROM part with a single
 * {0} placeholder, collects the WHERE predicates in a separate StringBuilder, and splices them in
 * at the end. GetParams must supply a SqlParameter for every @name that GetSqlString emits, and
 * both use the same key-present-and-non-blank test for each condition. Branch codes pasted into
 * SQL text pass through EscapeSqlLiteral, and the sale-price operator passes through
 * GetSafeOperator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data;
namespace EVMETOR.ESHOP5.Application.Bas
{
    public  partial class RptItemQueryAppService : BaseReportAppService<RptItemQueryDTO>
    {
        #region 重载方法

        /// <summary>
        /// 生成查询语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Branch code used for the t_pc_branch_price prefix join and the sale-price function.
            // It starts as the caller's branch, may be replaced by the area's first granted
            // branch, and is finally replaced by an explicit branch_no condition, which wins
            // because it is applied last. The supplier-visibility filter further down still uses
            // the original currentBranchNo.
            string currentBranchNoBak = currentBranchNo;
            if (isAreaLogin)
            {
                string strDpfmNo = currentAreaNo.Trim();
                if (true)
                {
                    IOperGrantService _operGrantSrv = new OperGrantService();
                    // For an area login, the branches granted to the area are fetched and the
                    // first one becomes the price branch. When the list is empty, the caller's
                    // branch is kept.
                    List<string> operGrant = _operGrantSrv.GetGrantBranch(string.Empty, "0000", isAreaLogin, currentAreaNo).GrantBranchNoList();
                    if (operGrant.Count > 0)
                        currentBranchNoBak = operGrant.FirstOrDefault();
                }
            }

            // sb holds only WHERE predicates, each beginning with AND, so that they can follow a
            // fixed 'where 1=1'. Predicates appear in the order the conditions are checked below.
            StringBuilder sb = new StringBuilder();
            // A branch_no condition does two things: it filters b.branch_no by the @branch_no
            // pattern (GetParams appends %), and it replaces the join prefix. Example: " 01 " is
            // trimmed to "01", so the join takes price rows whose branch starts with 01 and the
            // WHERE keeps rows where b.branch_no is like '01%'.
            if (conditions.Keys.Contains("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				sb.AppendFormat(" and b.branch_no like @branch_no ");
				currentBranchNoBak = conditions["branch_no"].ToObject<string>().Trim();
			}

			StringBuilder strSql = new StringBuilder();
            OperGrantService _operGrantService = new OperGrantService();
            // Operators without the stock right get constant zero stock columns instead of the
            // summed quantities. The joins are built the same way either way.
            var hasStockGrant = _operGrantService.HasStockRight(currentOperId);
            strSql.Append("SELECT a.item_no, a.item_subno, a.item_name, a.item_subname,a.item_englishname,a.vip_acc_num,");
			strSql.Append(" a.item_rem, a.item_clsno,c.item_clsname, a.item_brand, d.item_brandname,");
			strSql.Append("a.unit_no, a.item_size, a.purchase_spec,a.product_area,");
			// Each ISNULL(b.x, a.x) prefers the branch price row and falls back to the item master
			// value. An item with no matching t_pc_branch_price row therefore shows its master
			// prices.
			strSql.Append("ISNULL(b.scheme_price, a.scheme_price) as scheme_price,");
			strSql.Append("ISNULL(b.base_price, a.base_price) as base_price,");
			strSql.Append("ISNULL(b.sale_price, a.sale_price) as sale_price,");
			strSql.Append("ISNULL(b.vip_price, a.vip_price) as vip_price,");
			strSql.Append("ISNULL(b.vip_price2, a.vip_price2) as vip_price2,");
			strSql.Append("ISNULL(b.vip_price3, a.vip_price3) as vip_price3,");
			strSql.Append("ISNULL(b.vip_price4, a.vip_price4) as vip_price4,");
			strSql.Append("ISNULL(b.vip_price5, a.vip_price5) as vip_price5,");
			strSql.Append("ISNULL(b.base_price1, a.base_price1) as base_price1,");
			strSql.Append("ISNULL(b.base_price2, a.base_price2) as base_price2,");
			strSql.Append("ISNULL(b.base_price3, a.base_price3) as base_price3,");
			strSql.Append("ISNULL(b.base_price4, a.base_price4) as base_price4,");
			strSql.Append("ISNULL(b.base_price5, a.base_price5) as base_price5,");
			strSql.Append("ISNULL(b.base_price6, a.base_price6) as base_price6,");
			strSql.Append("ISNULL(b.base_price7, a.base_price7) as base_price7,");
			strSql.Append("ISNULL(b.base_price8, a.base_price8) as base_price8,");
            // The cost price comes from the database function for the joined price row's branch;
            // when no b row matched, b.branch_no is NULL.
            strSql.Append("dbo.fn_get_branch_price(a.item_no,'price',b.branch_no) as price,");
            // dpfm_type routes return_rate into one of two columns: 0 fills return_rate and 1
            // fills return_rate_p, and the other column is 0.
            strSql.Append("(case dpfm_type when 0 then a.return_rate else 0 end) as return_rate,");
			strSql.Append("(case dpfm_type when 1 then a.return_rate else 0 end) as return_rate_p,");
			// The raw supplier flag is kept under alias d, while the item_sup_flag column name
			// carries the SW code name. Likewise e, f and g below hold the raw sale_flag,
			// combine_sta and measure_flag codes next to their label columns.
			strSql.Append("a.sale_min_price ,a.main_supcust as supcust_no,e.sup_name as supcust_name,a.item_sup_flag as d ,");
			strSql.Append("(select code_name from t_bd_base_code where type_no = 'SW' and t_bd_base_code.code_id =  a.item_sup_flag) as item_sup_flag,  ");
			strSql.Append("a.build_date,  a.modify_date,dbo.fn_get_oper_name(a.modify_oper_id) as last_modi_man,");
			strSql.Append("dbo.fn_get_oper_name(a.new_oper_id) as build_man,change_price,en_dis,en_gift, ");

			strSql.Append("ISNULL(b.sale_flag, a.sale_flag) as e,");
			// Only codes '0' to '3' get a label; any other code yields NULL because this CASE has
			// no ELSE.
			strSql.Append("(case ISNULL(b.sale_flag, a.sale_flag) when '0' then '正常' when '1' then '停售' when '2' then '淘汰'  when '3' then '停购' end) as sale_flag,  ");
			strSql.Append("vip_acc_flag,purchase_tax,sale_tax,item_stock,a.combine_sta as f,");
			// combine_sta has no ELSE either, so an unlisted code yields NULL. measure_flag below
			// falls back to its first label instead.
			strSql.Append("(case combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) as combine_sta, ");
            strSql.Append("base_sn_flag,  a.measure_flag as g,");
			strSql.Append("(case measure_flag when '0' then '普通' when '1' then '计重' when '2' then '计数' else '普通' end) as measure_flag, ");
			strSql.Append("branch_price,s1.code_name as pro_code1,s2.code_name as pro_code2,s3.code_name as pro_code3,s4.code_name as pro_code4,");
			strSql.Append("s5.code_name as pro_code5,s6.code_name as pro_code6,");
			// avg_rate = (sale - price) / sale, with each value taking the branch override first;
			// sale 10 and price 7 give 0.3. A zero sale price returns 0 instead of dividing, and a
			// NULL sale price falls to the ELSE and gives NULL.
			strSql.Append("(case when ISNULL(b.sale_price, a.sale_price) =0 then 0 ");
			strSql.Append("else (ISNULL(b.sale_price, a.sale_price) -ISNULL(b.price, a.price))/ISNULL(b.sale_price, a.sale_price) end) as avg_rate,  ");
			strSql.Append("CASE a.stock_type WHEN 'B' THEN '标准' WHEN 'P' THEN '批次' ELSE '其他' END AS stock_type,");

			// Unlike avg_rate, the cost here comes from fn_get_branch_price and a missing cost
			// counts as 0, so sale 10 with no cost gives 1. A NULL sale price is treated as 0, so
			// the result is 0.
			strSql.Append("CASE ISNULL(ISNULL(b.sale_price,\r\n                                            a.sale_price), 0)\r\n                            WHEN 0 THEN 0\r\n                            ELSE ( ISNULL(b.sale_price, a.sale_price)\r\n                                    - ISNULL(dbo.fn_get_branch_price(a.item_no,\r\n                                                    'price',\r\n                                                    b.branch_no), 0) )\r\n                                / ISNULL(b.sale_price, a.sale_price)\r\n                        END AS gross_profit_rate , ");
            if (hasStockGrant)
            {
                // Both stock columns read the same summed quantity. isnull turns a missing s row
                // into 0.
                strSql.Append(" stock_qty = isnull(s.stock_qty, 0.0000) ");
                strSql.Append(", real_stock_qty = isnull(s.stock_qty, 0.0000) ");
            }
            else
            {
                strSql.Append(" 0.0000 as stock_qty,0.0000 as real_stock_qty");
            }
            // The leading comma continues the select list after either stock branch, since neither
            // ends with a comma.
            strSql.Append(" ,x.item_barcode, x.color_id, x.size_id, t1.color_name, t2.size_name, a.year_no, a.season_no, t3.season_name,a.item_picture  ");
            // When several feature codes match after trimming, top 1 picks one name; no match
            // gives an empty string.
            strSql.Append(",price_property_name=isnull((SELECT top 1 price_feature_name FROM t_bd_price_feature_code WHERE LTRIM(RTRIM(t_bd_price_feature_code.price_feature_id))=a.price_property),'')");

            // x drives the query, so there is one output row per barcode, and the inner join drops
            // barcodes without an item row. The price join matches by prefix, so an item with
            // several matching price rows appears once per row. A null branch code formats as
            // empty text, which makes the pattern '%' and matches every branch. Because strSql
            // later goes through string.Format, the embedded code must not contain braces.
            strSql.AppendFormat(@" FROM t_bd_item_barcode x inner join t_bd_item_info a on x.item_no = a.item_no LEFT JOIN t_pc_branch_price b ON b.branch_no like '{0}%' and a.item_no = b.item_no", EscapeSqlLiteral(currentBranchNoBak));

            strSql.Append(" LEFT JOIN t_bd_item_cls c ON c.item_clsno = a.item_clsno");
			strSql.Append(" LEFT JOIN t_bd_item_brand d ON d.item_brand = a.item_brand");
			// e is used later by the supplier-visibility filter. Comparing e.branch_grant is never
			// true when the main supplier has no row here, so such items are dropped whenever that
			// filter is added.
			strSql.Append(" LEFT JOIN t_bd_supcust_info e ON e.supcust_no = a.main_supcust");
			// s1 to s6 translate pro_code1 to pro_code6 through the base-code table, each with its
			// own type_no.
			strSql.Append(" LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id = a.pro_code1");
			strSql.Append(" LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id = a.pro_code2");
			strSql.Append("	LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id = a.pro_code3");
			strSql.Append(" LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id = a.pro_code4");
			strSql.Append(" LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id = a.pro_code5");
			strSql.Append(" LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id = a.pro_code6 left join t_bd_color_code t1 on x.color_id = t1.color_id left join t_bd_size_code  t2 on x.size_id = t2.size_id left join t_bd_season_code t3 on a.season_no = t3.season_id ");
            // Stock is summed per barcode over all branches that share the same first four
            // characters; for example, rows in ABCD01 and ABCD02 add up under ABCD. The sum
            // attaches only when that four-character key equals b.branch_no exactly. With no b
            // row, or with a branch code of another length, s is NULL and the stock shows 0.
            strSql.Append(" left join (select LEFT(branch_no, 4) as branch_no ,item_barcode,sum(isnull(stock_qty,0)) as stock_qty FROM dbo.t_im_barcode_stock group by LEFT(branch_no, 4),item_barcode	) s on  s.item_barcode = x.item_barcode and  s.branch_no = b.branch_no");
			// Placeholder for the WHERE clause, filled by the final string.Format; strSql must
			// contain no other braces.
			strSql.Append(" {0}");

			// Each filter is added only when its key is present and non-blank after trimming.
			// Match modes come from the wildcards GetParams adds: item_no and item_rem match
			// anywhere in the text, while most other LIKE filters match by prefix.
			if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
			{
				sb.Append(" AND a.item_no like @item_no ");
			}
			if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
			{
				sb.Append(" AND a.item_subno like @item_subno");
			}
			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
			{
				sb.Append(" AND a.item_clsno like @item_clsno");
			}
			if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
			{
				sb.Append(" AND a.item_brand like @item_brand");
			}
			if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                // isnull lets items with no remark take part in the comparison as an empty string.
                sb.Append(" AND  (isnull(a.item_rem,'') like @item_rem)");
			}
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // With the bracket form handled in GetParams, this LIKE becomes an exact match;
                // otherwise it is a prefix match.
                sb.Append(" AND  (a.main_supcust like @supcust_no)");
            }
            // The sale price is computed per item for the chosen branch and trade type, then
            // compared with @sale_price. GetSafeOperator turns '>= ' into '>=' and 'LIKE' into
            // '='. A sale_price condition needs a sale_operator key as well, or the dictionary
            // lookup throws. The trade type is pasted in without quotes.
            if (conditions.Keys.Contains("sale_price") && !string.IsNullOrEmpty(conditions["sale_price"].ToObject<string>().Trim()))
                sb.AppendFormat(" and dbo.fn_get_item_price(a.item_no ,'sale_price','{0}',{1}) " + GetSafeOperator(conditions["sale_operator"].ToObject<string>()) + " @sale_price ", EscapeSqlLiteral(currentBranchNoBak), currentBranchTradeType);

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (x.item_barcode like @item_barcode)");
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                // Color, size and season are compared exactly, with no wildcard.
                sb.Append(" AND  (x.color_id = @color_id)");
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (x.size_id = @size_id)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (a.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (a.season_no = @season_id)");
            }

                //根据权限中的品类权限 品牌权限 控制相应的数据
                DataRightType dataGrantType = DataRightType.NclsInheritance;
            // CheckDataGrant reports whether the operator holds a data grant, its type and the
            // list text that is pasted inside IN(...). The grant is applied only when
            // UsePriceDataAuthorization is on.
            string dataGrantData = string.Empty;
            bool IsHandlePriceData = UsePriceDataAuthorization();
            bool hasGrant = CheckDataGrant(currentOperId, out dataGrantType, out dataGrantData);
            if (IsHandlePriceData)
            {
                if (hasGrant)
                {
                    if (dataGrantType == DataRightType.Brand)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With setting "1", a brand must appear in the list exactly. Otherwise a
                        // brand passes when its first two or first one characters are listed;
                        // brand 0312 passes with '03' or '0' in the list.
                        if (brand_one_level_6bit == "1")
                        {
                            sb.AppendFormat(" AND (a.item_brand IN({0})) ", dataGrantData);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", dataGrantData);
                        }
                    }
                    else if (dataGrantType == DataRightType.NclsInheritance)
                    {
                        // Categories use the same two-or-one-character prefix rule. Grant types
                        // other than Brand and NclsInheritance add no filter.
                        sb.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", dataGrantData);
                    }
                }
                else
                {
                    // When the setting is on but the operator has no grant, this predicate empties
                    // the result.
                    sb.Append(" AND 1=2");
                }
            }
			// Operator "1001" skips the supplier-visibility filter. For everyone else, the rules
			// below are based on the operator's own branch, not on the price branch.
			if (currentOperId != "1001")
			{
				IBranchService branchService = new BranchService();
				t_bd_branch_info branch = branchService.GetBranchInfo(currentBranchNo);
				if (branch != null)
				{
					// Two cases lead here: trade type "1" compares suppliers against the branch
					// itself, and other branches with a header other than "0000" compare against
					// that header.
					if (branch.trade_type == "1" || branch.branch_header != "0000")
					{
						string batch_belongto = branch.trade_type == "1" ? branch.branch_no : branch.branch_header;
						if (branch.trade_type == "1")
						{
							// Trade type "1" shows suppliers granted to this branch, plus
							// "0000"-granted suppliers when isSupVisible is "1".
							sb.AppendFormat(" and ( e.branch_grant = '{0}' ", batch_belongto);
							if (branch.isSupVisible == "1")
							{
								sb.AppendFormat(" or e.branch_grant = '{0}' ", "0000");
							}
							sb.Append(" )");
						}
						else
						{
							// The group starts as 1=2, so it passes nothing unless isSupVisible
							// adds alternatives.
							sb.AppendFormat(" and ( 1=2 ");
							if (branch.isSupVisible == "1")
							{
								sb.AppendFormat(" or e.branch_grant = '{0}' ", batch_belongto);
								// The header branch's own isSupVisible decides whether
								// "0000"-granted suppliers are added too.
								t_bd_branch_info batch_branch = branchService.GetBranchInfo(batch_belongto);
								if (batch_branch.isSupVisible == "1")
								{
									sb.AppendFormat(" or e.branch_grant = '{0}' ", "0000");
								}
							}
							sb.Append(" )");
						}
					}
					else
					{
						// Branches that are not trade type "1" and have header "0000" see only
						// "0000"-granted suppliers.
						sb.AppendFormat(" and e.branch_grant = '{0}' ", "0000");
					}
				}
				else
				{
					// An unknown current branch yields no rows.
					sb.Append(" and 1=2 ");
				}
			}
			// Keeps rows with positive summed stock; rows without an s match also drop out,
			// because NULL > 0 is not true.
			if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
			{
                sb.Append("  and s.stock_qty > 0 ");
			}
            // where stays empty when no predicate was added, which leaves the placeholder blank;
            // otherwise 'where 1=1' lets every predicate begin with AND.
            string where = sb.Length > 0 ? string.Format("where 1=1 {0}", sb.ToString()) : "";
			string sql = string.Format(strSql.ToString(), where);
            return sql;
        }
        /// <summary>
        /// 查询时生成查询语句版本2
        /// </summary>
        /// <returns></returns>
        protected string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,string currentAreaNo,bool?isExport=false)
        {
            // Unlike the override, there is no area-login lookup here: the join prefix comes from
            // currentBranchNo, or from an explicit branch_no condition.
            string currentBranchNoBak = currentBranchNo;

            StringBuilder sb = new StringBuilder();

            if (conditions.Keys.Contains("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.AppendFormat(" and b.branch_no like @branch_no ");
                currentBranchNoBak = conditions["branch_no"].ToObject<string>().Trim();
            }
            StringBuilder strSql = new StringBuilder();
            OperGrantService _operGrantService = new OperGrantService();
            var hasStockGrant = _operGrantService.HasStockRight(currentOperId);
            strSql.Append("SELECT a.item_no, a.item_subno, a.item_name, a.item_subname,a.item_englishname,a.vip_acc_num,");
            strSql.Append(" a.item_rem, a.item_clsno,c.item_clsname, a.item_brand, d.item_brandname,");
            strSql.Append("a.unit_no, a.item_size, a.purchase_spec,a.product_area,");
            strSql.Append("ISNULL(b.scheme_price, a.scheme_price) as scheme_price,");
            strSql.Append("ISNULL(b.base_price, a.base_price) as base_price,");
            strSql.Append("ISNULL(b.sale_price, a.sale_price) as sale_price,");
            strSql.Append("ISNULL(b.vip_price, a.vip_price) as vip_price,");
            strSql.Append("ISNULL(b.vip_price2, a.vip_price2) as vip_price2,");
            strSql.Append("ISNULL(b.vip_price3, a.vip_price3) as vip_price3,");
            strSql.Append("ISNULL(b.vip_price4, a.vip_price4) as vip_price4,");
            strSql.Append("ISNULL(b.vip_price5, a.vip_price5) as vip_price5,");
            strSql.Append("ISNULL(b.base_price1, a.base_price1) as base_price1,");
            strSql.Append("ISNULL(b.base_price2, a.base_price2) as base_price2,");
            strSql.Append("ISNULL(b.base_price3, a.base_price3) as base_price3,");
            strSql.Append("ISNULL(b.base_price4, a.base_price4) as base_price4,");
            strSql.Append("ISNULL(b.base_price5, a.base_price5) as base_price5,");
            strSql.Append("ISNULL(b.base_price6, a.base_price6) as base_price6,");
            strSql.Append("ISNULL(b.base_price7, a.base_price7) as base_price7,");
            strSql.Append("ISNULL(b.base_price8, a.base_price8) as base_price8,");
            strSql.Append("dbo.fn_get_branch_price(a.item_no,'price',b.branch_no) as price,");
            strSql.Append("(case dpfm_type when 0 then a.return_rate else 0 end) as return_rate,");
            strSql.Append("(case dpfm_type when 1 then a.return_rate else 0 end) as return_rate_p,");
            strSql.Append("a.sale_min_price ,a.main_supcust as supcust_no,e.sup_name as supcust_name,a.item_sup_flag as d ,");
            strSql.Append("(select code_name from t_bd_base_code where type_no = 'SW' and t_bd_base_code.code_id =  a.item_sup_flag) as item_sup_flag,  ");
            strSql.Append("a.build_date,  a.modify_date,dbo.fn_get_oper_name(a.modify_oper_id) as last_modi_man,");
            strSql.Append("dbo.fn_get_oper_name(a.new_oper_id) as build_man,change_price,en_dis,en_gift, ");

            strSql.Append("ISNULL(b.sale_flag, a.sale_flag) as e,");
            strSql.Append("(case ISNULL(b.sale_flag, a.sale_flag) when '0' then '正常' when '1' then '停售' when '2' then '淘汰'  when '3' then '停购' end) as sale_flag,  ");
            strSql.Append("vip_acc_flag,purchase_tax,sale_tax,item_stock,a.combine_sta as f,");
            strSql.Append("(case combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) as combine_sta, ");
            strSql.Append("base_sn_flag,  a.measure_flag as g,");
            strSql.Append("(case measure_flag when '0' then '普通' when '1' then '计重' when '2' then '计数' else '普通' end) as measure_flag, ");
            strSql.Append("branch_price,s1.code_name as pro_code1,s2.code_name as pro_code2,s3.code_name as pro_code3,s4.code_name as pro_code4,");
            strSql.Append("s5.code_name as pro_code5,s6.code_name as pro_code6,");
            strSql.Append("(case when ISNULL(b.sale_price, a.sale_price) =0 then 0 ");
            strSql.Append("else (ISNULL(b.sale_price, a.sale_price) -ISNULL(b.price, a.price))/ISNULL(b.sale_price, a.sale_price) end) as avg_rate,  ");
            strSql.Append("CASE a.stock_type WHEN 'B' THEN '标准' WHEN 'P' THEN '批次' ELSE '其他' END AS stock_type,");

            // This gross_profit_rate reads only the item master a.sale_price and a.price and
            // ignores branch overrides; sale 8 and price 6 give 0.25.
            strSql.Append("CASE ISNULL(a.sale_price,0) WHEN 0 THEN 0 ELSE (a.sale_price-ISNULL(a.price,0))/a.sale_price END AS gross_profit_rate, ");
            if (hasStockGrant)
            {
                strSql.Append(" stock_qty = isnull(s.stock_qty, 0.0000) ");
                strSql.Append(", real_stock_qty = isnull(s.stock_qty, 0.0000) ");
            }
            else
            {
                strSql.Append(" 0.0000 as stock_qty,0.0000 as real_stock_qty");
            }

            // This select list ends at season_name, without the item picture column.
            strSql.Append(" ,x.item_barcode, x.color_id, x.size_id, t1.color_name, t2.size_name, a.year_no, a.season_no, t3.season_name  ");
            strSql.Append(",price_property_name=isnull((SELECT top 1 price_feature_name FROM t_bd_price_feature_code WHERE LTRIM(RTRIM(t_bd_price_feature_code.price_feature_id))=a.price_property),'')");

            strSql.AppendFormat(@" FROM t_bd_item_barcode x inner join t_bd_item_info a on x.item_no = a.item_no LEFT JOIN t_pc_branch_price b ON b.branch_no like '{0}%' and a.item_no = b.item_no", EscapeSqlLiteral(currentBranchNoBak));
            strSql.Append(" LEFT JOIN t_bd_item_cls c ON c.item_clsno = a.item_clsno");
            strSql.Append(" LEFT JOIN t_bd_item_brand d ON d.item_brand = a.item_brand");
            strSql.Append(" LEFT JOIN t_bd_supcust_info e ON e.supcust_no = a.main_supcust");
            strSql.Append(" LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id = a.pro_code1");
            strSql.Append(" LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id = a.pro_code2");
            strSql.Append("	LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id = a.pro_code3");
            strSql.Append(" LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id = a.pro_code4");
            strSql.Append(" LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id = a.pro_code5");
            strSql.Append(" LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id = a.pro_code6 left join t_bd_color_code t1 on x.color_id = t1.color_id left join t_bd_size_code  t2 on x.size_id = t2.size_id left join t_bd_season_code t3 on a.season_no = t3.season_id ");
            strSql.Append(" left join (select LEFT(branch_no, 4) as branch_no ,item_barcode,sum(isnull(stock_qty,0)) as stock_qty FROM dbo.t_im_barcode_stock group by LEFT(branch_no, 4),item_barcode	) s on  s.item_barcode = x.item_barcode and  s.branch_no = b.branch_no");
            // The WHERE placeholder; the same no-other-braces rule applies to strSql.
            strSql.Append(" {0} ");

            // This predicate is always added first, so rows with no matching branch price row are
            // dropped. That turns the b LEFT JOIN into a filter and means the WHERE clause is
            // never empty in this variant.
            sb.Append(" and a.item_no = b.item_no ");
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_no like @item_no ");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_subno like @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (isnull(a.item_rem,'') like @item_rem)");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (a.main_supcust like @supcust_no)");
            }
            if (conditions.Keys.Contains("sale_price") && !string.IsNullOrEmpty(conditions["sale_price"].ToObject<string>().Trim()))
                sb.AppendFormat(" and dbo.fn_get_item_price(a.item_no ,'sale_price','{0}',{1}) " + GetSafeOperator(conditions["sale_operator"].ToObject<string>()) + " @sale_price ", EscapeSqlLiteral(currentBranchNoBak), currentBranchTradeType);

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (x.item_barcode like @item_barcode)");
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (x.color_id = @color_id)");
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (x.size_id = @size_id)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (a.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (a.season_no = @season_id)");
            }

            #region 根据权限设置显示的数据
            //根据权限中的品类权限 品牌权限 控制相应的数据
            DataRightType dataGrantType = DataRightType.NclsInheritance;
            // Data-grant filtering follows the same rules as the override above.
            string dataGrantData = string.Empty;
            bool IsHandlePriceData = UsePriceDataAuthorization();
            bool hasGrant = CheckDataGrant(currentOperId, out dataGrantType, out dataGrantData);
            if (IsHandlePriceData)
            {
                if (hasGrant)
                {
                    if (dataGrantType == DataRightType.Brand)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            sb.AppendFormat(" AND (a.item_brand IN({0})) ", dataGrantData);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", dataGrantData);
                        }
                    }
                    else if (dataGrantType == DataRightType.NclsInheritance)
                    {
                        sb.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", dataGrantData);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }
            #endregion
            // The supplier-visibility filter is the same as in the override and also uses the
            // operator's own branch.
            if (currentOperId != "1001")
            {
                IBranchService branchService = new BranchService();
                t_bd_branch_info branch = branchService.GetBranchInfo(currentBranchNo);
                if (branch != null)
                {
                    if (branch.trade_type == "1" || branch.branch_header != "0000")
                    {
                        string batch_belongto = branch.trade_type == "1" ? branch.branch_no : branch.branch_header;
                        if (branch.trade_type == "1")
                        {
                            sb.AppendFormat(" and ( e.branch_grant = '{0}' ", batch_belongto);
                            if (branch.isSupVisible == "1")
                            {
                                sb.AppendFormat(" or e.branch_grant = '{0}' ", "0000");
                            }
                            sb.Append(" )");
                        }
                        else
                        {
                            sb.AppendFormat(" and ( 1=2 ");
                            if (branch.isSupVisible == "1")
                            {
                                sb.AppendFormat(" or e.branch_grant = '{0}' ", batch_belongto);
                                t_bd_branch_info batch_branch = branchService.GetBranchInfo(batch_belongto);
                                if (batch_branch.isSupVisible == "1")
                                {
                                    sb.AppendFormat(" or e.branch_grant = '{0}' ", "0000");
                                }
                            }
                            sb.Append(" )");
                        }
                    }
                    else
                    {
                        sb.AppendFormat(" and e.branch_grant = '{0}' ", "0000");
                    }
                }
                else
                {
                    sb.Append(" and 1=2 ");
                }
            }
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                sb.Append("  and s.stock_qty > 0 ");
            }
            // sb always holds at least the join predicate here, so the where text is always
            // produced.
            string where = sb.Length > 0 ? string.Format("where 1=1 {0}", sb.ToString()) : "";
            string sql = string.Format(strSql.ToString(), where);
            return sql;
        }
        /// <summary>
        /// 合计数据对应的查询语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The report defines no totals query, so an empty string is returned.
            return "";
        }
        /// <summary>
        /// 获取动态参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Adds one parameter per active condition, using the same test as GetSqlString. The
            // wildcard placement in each value sets the match mode of the matching LIKE.
            List<SqlParameter> dbParams = new List<SqlParameter>();
			if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that begins with '[' and contains ']' is taken as an exact code. For
                // "[AB]xyz", IndexOf(']') is 3 and Substring(1, 2) gives "AB" with no wildcard;
                // "[]" gives an empty string.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    dbParams.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    // Otherwise the value matches by prefix: "S01" becomes "S01%".
                    dbParams.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
			if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
			{
				dbParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
			{
				// item_no matches anywhere: "12" becomes "%12%".
				dbParams.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
			{
				dbParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
			{
				dbParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
			}
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                dbParams.Add(new SqlParameter("@item_rem", "%" + conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }

			if (conditions.ContainsKey("sale_price") && !string.IsNullOrEmpty(conditions["sale_price"].ToObject<string>().Trim()))
			{
				// Convert.ToDecimal parses using the current culture and throws on text such as
				// "12a"; "12.5" becomes 12.5.
				dbParams.Add(new SqlParameter("@sale_price", Convert.ToDecimal(conditions["sale_price"].ToObject<string>().Trim())));
				dbParams.Add(new SqlParameter("@sale_operator", conditions["sale_operator"].ToObject<string>().Trim()));
			}
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// The branch pattern pairs with the b.branch_no LIKE predicate, so "01" becomes
				// "01%".
				dbParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
			}
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                dbParams.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                // Color, size and season values are sent without wildcards to match the =
                // predicates.
                dbParams.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                dbParams.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                dbParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                dbParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return dbParams;
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 检查供应商是否为指定类型
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Returns true when at least one supplier row has both the given number and flag. Null
            // arguments are sent as empty strings, so they match only rows with empty values. All
            // matching rows are loaded and then counted.
            EvmetorRepository rep = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> supcustinfos = rep.Database.SqlQuery<t_bd_supcust_info>(sql, new SqlParameter("@supcust_no", supcust_no ?? string.Empty), new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (supcustinfos.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes so that a value stays inside a quoted SQL literal: O'B becomes
            // O''B. Null is returned unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 只允许合法的比较运算符
        /// </summary>
        private static string GetSafeOperator(string op)
        {
            // Trims the input and returns it only when it is one of the seven listed comparison
            // operators. Null, empty or any other text becomes '=', so the operator pasted into
            // SQL is always one of these seven.
            string trimmed = op == null ? string.Empty : op.Trim();
            switch (trimmed)
            {
                case "=":
                case ">":
                case "<":
                case ">=":
                case "<=":
                case "<>":
                case "!=":
                    return trimmed;
                default:
                    return "=";
            }
        }
        #endregion

        #region 基类方法重定义

        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="columns"></param>
        /// <param name="conditions"></param>
        /// <param name="filePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptItemQueryDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                // When a summary is given, its time value is forwarded to Query; otherwise null is
                // passed.
                var totalDto = default(DateTime?);
                if (sum != null)
                {
                    totalDto = sum.time;
                }
                RptItemQueryAppService service = new RptItemQueryAppService();

                // Query is called with null for its first two arguments and false as its final
                // flag, using the same sort and conditions as the screen.
                List<RptItemQueryDTO> data = Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo,totalDto,false);
                if (data.Count == 0)
                {
                    // With no rows, no file is written, filePath is left unchanged and the message
                    // is returned through error.
                    error = "没有数据导出！";
                    return false;
                }
                // HandleExportDatas runs before the summary row is appended, so the summary row
                // does not go through it.
                HandleExportDatas(data);
                if (sum != null && sum.row != null)
                {
                    // The summary row is appended last, so it becomes the final row of the sheet.
                    data.Add(sum.row);
                }

                //导出模板草稿文件
                Dictionary<string, ExcelColumnFormatter> dicColType = CreateExcelColumnFormatterDic();
                Dictionary<string, string> dicHAlignType = CreateExcelColumnStyleDic();

                // Columns are written in orderIndex order. A null columns list throws here and is
                // reported through the catch.
                var exportExcelCols = columns.OrderBy(e => e.orderIndex).ToList();

                // createExcel receives the rows, the ordered columns, the per-column formatters
                // and alignments, and the conditions, and it returns the path that is handed back
                // through filePath.
                filePath = createExcel(
                    data
                    , exportExcelCols
                    , dicColType
                    , dicHAlignType
                    , conditions
                );
                return true;
            }
            catch (Exception ex)
            {
                // Any exception becomes the error text with a false result; filePath is changed
                // only by a successful createExcel call.
                error = ex.Message;
                return false;
            }
        }

        public t_bd_item_info getItemInfo(string item_no)
        {
            // Never returns null. When no item matches, or the match has an empty item_no, a new
            // default t_bd_item_info is returned, so callers must check item_no rather than test
            // for null. When several rows share the number, FirstOrDefault takes one of them.
            t_bd_item_info result = new t_bd_item_info();
            t_bd_item_info item = (from a in Repository.t_bd_item_info where a.item_no == item_no select a).FirstOrDefault();
            if (item != null && !string.IsNullOrEmpty(item.item_no))
            {
                result = item;
            }
            return result;
        }
        #endregion

    }
}
