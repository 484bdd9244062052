/*
 * Builds the SQL text and parameter list for a sales analysis report that totals daily sales
 * summaries per item and branch, then joins item, branch, price, stock and lookup details onto
 * each row. GetSqlString assembles the statement from the request conditions and system settings.
 * GetParams turns the same conditions into SqlParameter values, and the two must test the same
 * keys and read the same stock_quey_many_sel setting so that each placeholder gets exactly one
 * parameter. The remaining overrides give the base report service its subtotal columns and
 * expressions, the branch_no grouping and the default sort. Query runs the base query and, when
 * subtotals are switched off, removes the subtotal rows.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售商品分析应用服务
    /// </summary>
    public class RptSaleAnalysisItemAppService : EVMETOR.ESHOP5.Application.Core.BaseGroupReportAppService<Rtm.RptSaleAnalysisItemDTO>
    {
        /// <summary>
        /// Builds the statement in three layers. The first is a grouped subquery over t_rm_daysum
        /// whose WHERE is filled into placeholder {0} at the end. The second is an inner join to
        /// items and branches whose ON clauses carry the grant and item filters. The third is a set
        /// of left joins for descriptive columns, followed by outer filters. A condition counts
        /// only when its key exists and its trimmed text is non-empty; GetParams applies the same
        /// test to decide whether the matching parameter exists.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Enables the extra class-level columns and the purchase-history subquery; the select
            // list and the join list must both honour this flag or the query references missing
            // aliases.
            bool isBYXCustomize = _sysSetSrv.GetSystemValByVarId("ixsavel_customize", null) == "1";
            // While this stays false, the final Format call puts the literal '****' where the
            // supplier name would be.
            bool isSupVisible = false;

            BranchService branch=new BranchService();
            // Branch "0000" always sees supplier names; other branches see them only when their
            // setting returns "1", otherwise the name column is masked.
            if (currentBranchNo == "0000" || branch.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupVisible = true;
            }
            

            // Worked row: sale_qty 10, ret_qty 2 and giv_qty 1 give sum_qty 9. With sale_price 50,
            // sum_qty 4 and sum_amt 160, the row gets ori_sale_amt 200, real_sale_price 40 and
            // dct_rate 0.8. When sum_qty is 0, the real price falls back to the branch sale price
            // and dct_rate to 1.00, so neither expression divides by zero.
            StringBuilder sbSql = new StringBuilder();
            // Tax split assumes sale_tax is a rate, e.g. sum_amt 113 with sale_tax 0.13 gives
            // not_tax_amt 100 and tax_amt 13; a null tax counts as 0, so nothing is taken as tax.
            sbSql.Append(@"select b.item_name as item_name, 
b.item_subname,   
b.unit_no,   
b.item_size,
b.item_clsno as item_clsno,
c.item_clsname,
b.item_brand,
b.year_no,sn.season_name, CONVERT(VARCHAR(15), b.newprod_tiem, 23) AS newprod_tiem,
(case b.combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) as combine_sta,
d.item_brandname,
g.sale_price as sale_branch_price,
g.price, 
b.item_picture,
b.main_supcust, f.branch_clsno,
f.branch_clsname,
r.oper_date as last_purchase_time,
pro_code1 = s1.code_name, 
pro_code2 = s2.code_name,
pro_code3 = s3.code_name,
pro_code4 = s4.code_name,
pro_code5 = s5.code_name,
pro_code6 = s6.code_name,
supcust_clsname=s8.supcust_clsname,
b.item_subno, {1} as sup_name,
t_bd_branch_info.branch_name,
round(isnull(e.sum_amt/(1 + isnull(b.sale_tax,0)),0),4) as not_tax_amt,
round(e.sum_amt - (isnull(e.sum_amt/(1 + isnull(b.sale_tax,0)),0)),4) as tax_amt,
b.sale_tax  ,     
isnull(h.stock_qty,0) as stock_qty,
g.sale_price * e.sum_qty as ori_sale_amt,
case when e.sum_qty = 0 then g.sale_price else round(e.sum_amt / e.sum_qty, 4) end as real_sale_price,
case when e.sum_amt = 0 or e.sum_qty = 0 or g.sale_price = 0 then 1.00 else round(e.sum_amt / e.sum_qty / g.sale_price, 4) end as dct_rate,
fa.fabric_name, pf.price_feature_name, ag.age_name,
e.*,
");
            // The fixed select list ends with a comma after e.*, so one of the two branches below
            // must always append at least one more column before the FROM text.
            if (isBYXCustomize)
            {
                // Example: for item_clsno "010203", first_cls comes from "01", second_cls from
                // "0102", third_cls from "010203" and last_cls from the full number. For
                // item_clsno "01", second_cls and third_cls are blank.
                sbSql.Append(@"c1.item_clsname as first_cls,
case when len(b.item_clsno) > 2 then c2.item_clsname else '' end as second_cls,
case when len(b.item_clsno) > 4 then c3.item_clsname else '' end as third_cls,
c4.item_clsname as last_cls,
isnull(pi.total_pi_qty, 0) as total_pi_qty, pi.first_pi_date,
isnull(pi.last_pi_qty, 0) as last_pi_qty, isnull(pi.total_pi_time, 0) as total_pi_time
");
            }
            else
            {
                // Keeps total_pi_qty and total_pi_time present in every result so the sum
                // expressions that reference them still resolve.
                sbSql.Append(@"0.00 as total_pi_qty, 0 as total_pi_time ");
            }
            // Daily summaries are grouped per item and branch before joining; sum_qty counts gifts
            // as sold while sum_amt excludes gift amounts.
            sbSql.Append(@"from (
  select item_no,branch_no,
  round(sum(sale_qty),4) as sale_qty,   
  round(sum(sale_amt),4) as sale_amt,
  round(sum(ret_qty),4) as ret_qty, 
  round(sum(ret_amt),4) as ret_amt,   
  round(sum(giv_qty),4) as giv_qty,   
  round(sum(giv_amt) ,4) as giv_amt,  
  round(sum(dct_amount),4) as pre_amt,
  round(sum(sale_qty)-sum(ret_qty) +sum(giv_qty),4) as sum_qty,
  round(sum(sale_amt)-sum(ret_amt),4) as sum_amt
  from t_rm_daysum
  {0}
  group by item_no,branch_no
) e
");

            // Grant and item filters below are appended right after this join, so each must start
            // with AND and becomes part of its ON clause.
            sbSql.Append(@" inner join t_bd_item_info b on e.item_no = b.item_no ");
            //按小类授权
            string strUserClsGrant = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbSql.Append(strUserClsGrant);

            //按品牌授权
            string strUserBrandGrant = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Both grant strings reference alias b, so they can only be appended after the item
            // join that defines it, and before the branch join starts a new ON clause.
            sbSql.Append(strUserBrandGrant);
            // Each item filter reads its value with ToObject<string>().Trim() and, when the value
            // is non-empty, appends a condition whose parameter GetParams adds under the same
            // test. year_no gets a trailing "%" there, so this LIKE is a prefix match.
            if (conditions.ContainsKey("year_no")
                && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND  (b.year_no like @year_no)");
            }
            //季节编码
            if (conditions.ContainsKey("season_id")
                && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_no is compared by equality, and @season_id is passed without a wildcard.
                sbSql.Append(" AND  (b.season_no = @season_id)");
            }
            if (conditions.ContainsKey("online_year")
              && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Style 23 formats the date as yyyy-mm-dd text, and @online_year carries a
                // trailing "%". A value giving only the year, or the year and month, therefore
                // matches every date that begins with it.
                sbSql.Append(" AND CONVERT(VARCHAR(15), b.newprod_tiem, 23) like @online_year");
            }
            if (conditions.ContainsKey("item_subno")
                && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND b.item_subno LIKE @item_subno");
            }
            // This setting is read with default "0". GetParams reads it again, and both reads must
            // agree, or the numbered class and brand placeholders and their parameters fall out of
            // step.
            var stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            //小类
            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // In multi-select mode the value is split on ';' and each part becomes its own
                // prefix parameter; GetParams must produce the same count and numbering, e.g.
                // "01;02" gives @item_clsno_0 and @item_clsno_1.
                if (stock_quey_many_sel == "1")
                {
                    var item_clsnos = conditions["item_clsno"].ToObject<string>().Trim();
                    // Split keeps empty entries, so a value ending in ';' yields an extra part
                    // whose parameter is only "%". Parts are not trimmed one by one.
                    var arraylsItem_clsnos = item_clsnos.Split(';');
                    var strSqlItem_clsnos = "";
                    if (arraylsItem_clsnos != null && arraylsItem_clsnos.Length > 0)
                    {
                        for (int k = 0; k < arraylsItem_clsnos.Length; k++)
                        {
                            // The first part has no leading "or", so three parts read
                            // "b.item_clsno like @item_clsno_0 or b.item_clsno like @item_clsno_1
                            // or b.item_clsno like @item_clsno_2".
                            if (k == 0)
                            {
                                strSqlItem_clsnos += " b.item_clsno like @item_clsno_" + k;
                            }
                            else
                            {
                                strSqlItem_clsnos += "  or b.item_clsno like @item_clsno_" + k;
                            }
                        }
                    }
                    // The parentheses keep the OR list together. Without them, AND would bind
                    // first, and a row matching any later part could pass without the grant
                    // conditions before it in the ON clause.
                    sbSql.Append(" AND ( " + strSqlItem_clsnos + ") ");
                }
                else
                {
                    // Single-select mode uses one prefix parameter, so "01" matches every class
                    // number starting with "01".
                    sbSql.Append(" AND b.item_clsno LIKE @item_clsno");
                }

            }
            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            { 
                // Multi-select is checked first, so this setting only chooses between exact and
                // prefix matching when multi-select is off.
                var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stock_quey_many_sel == "1")
                {
                    var item_brands = conditions["item_brand"].ToObject<string>().Trim();
                    var arraylsItem_brands = item_brands.Split(';');
                    var strSqlItem_brands = "";
                    if (arraylsItem_brands != null && arraylsItem_brands.Length > 0)
                    {
                        for (int k = 0; k < arraylsItem_brands.Length; k++)
                        {
                            if (k == 0)
                            {
                                strSqlItem_brands += " b.item_brand like @item_brand_" + k;
                            }
                            else
                            {
                                strSqlItem_brands += "  or b.item_brand like @item_brand_" + k;
                            }
                        }
                    }
                    // This is the same parenthesised OR list as for classes, with parameters
                    // @item_brand_0, @item_brand_1 and so on.
                    sbSql.Append(" AND ( " + strSqlItem_brands + ") ");
                }
                else if (brand_one_level_6bit == "1")
                {
                    // This is an equality match; GetParams passes @item_brand without a wildcard
                    // in this mode.
                    sbSql.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    // This is a prefix match, so "A" matches every brand code beginning with "A".
                    sbSql.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            
            //商品供应商
            if (conditions.ContainsKey("supcust_no")
                && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // @supcust_no carries a trailing "%", so main_supcust matches by prefix.
                sbSql.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            //商品类型
            if (conditions.ContainsKey("combine_sta")
                && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // GetParams passes @combine_sta without a wildcard, so this LIKE matches the value
                // as given.
                sbSql.Append(" AND b.combine_sta LIKE @combine_sta");
            }
            //面料
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                // The condition key is fabric_id but the placeholder is @fabric_no. GetParams maps
                // one to the other, as it does pricefea_id to @price_property.
                sbSql.Append(" AND b.fabric_no = @fabric_no ");
            }
            //价格属性
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND b.price_property = @price_property ");
            }
            //年龄段
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND b.age_id = @age_id ");
            }
            //上架日期
            if(conditions.ContainsKey("build_bdate")&& !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                // Together with build_edate, this bounds build_date. GetParams sets the begin
                // bound to midnight and the end bound to 23:59:59, so both end days are included
                // in full.
                sbSql.Append(" AND b.build_date >= @build_bdate ");
            }
            //上架日期
            if (conditions.ContainsKey("build_edate") && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND b.build_date <= @build_edate ");
            }
            // Branch filters are appended to this join's ON clause, so they must follow it before
            // the left joins start.
            sbSql.Append(@" inner join t_bd_branch_info on t_bd_branch_info.branch_no = e.branch_no ");

            //营业组织小类
            if (conditions.ContainsKey("branch_clsno")
                && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL turns a missing branch class into empty text before the prefix match
                // against @branch_clsno.
                sbSql.Append(" AND ISNULL(t_bd_branch_info.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType")
                && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the branch number are compared against
                // branches of the chosen trade type.
                sbSql.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            // These lookups are left joins, so a sales row stays even when no brand, season,
            // price, stock or code row exists, and the related columns come back NULL; stock_qty
            // then shows 0 through isnull. The price row g is found by the first four characters
            // of the branch number, so branches sharing that prefix read the same price and
            // counter.
            sbSql.Append(@"
left join t_bd_item_brand d on b.item_brand=d.item_brand
left join t_bd_season_code sn  ON sn.season_id=b.season_no
left join t_bd_item_cls c on c.item_clsno = b.item_clsno
LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6
left join t_bd_supcust_info s7 on b.main_supcust=s7.supcust_no 
left join t_bd_supcust_cls s8 on s7.supcust_clsno=s8.supcust_clsno and s8.supcust_flag='S'
left join t_im_last_record r on b.item_no=r.item_no   and  r.branch_no=e.branch_no and r.trans_no='PI' 
left join t_bd_branch_area f on f.branch_clsno = t_bd_branch_info.branch_clsno   
left join t_pc_branch_price g on g.branch_no = left(e.branch_no,4) and g.item_no=e.item_no
left join (
  select item_no, branch_no, round(sum(isnull(stock_qty,0)),4) as stock_qty
  from t_im_branch_stock
  group by item_no,branch_no
) h on e.item_no = h.item_no and e.branch_no = h.branch_no
left join t_bd_fabric_code fa with(nolock) on b.fabric_no = fa.fabric_id
left join t_bd_price_feature_code pf with(nolock) on b.price_property = pf.price_feature_id
left join t_bd_age_group ag with(nolock) on b.age_id = ag.age_id
");
            // Under the flag, the purchase-history subquery pi groups 'PI' flow rows per item and
            // branch. total_pi_qty sums real_qty, total_pi_time counts distinct voucher numbers,
            // first_pi_date is the earliest oper_date, and last_pi_qty is the real_qty of the row
            // with the highest flow_id. For flow 5 with qty 10 and flow 9 with qty 4, on separate
            // vouchers, this gives 14, 2 and 4.
            if (isBYXCustomize)
            {
                // The purchase-history subquery reuses the item and branch prefix filters so it
                // scans only the rows the report can join to.
                string piWhere = string.Empty;
                if (conditions.ContainsKey("item_no"))
                {
                    string tempValue = conditions["item_no"].ToString().Trim();
                    if (tempValue.Length > 0)
                    {
                        // The fragment starts with "and" because it is placed after trans_no =
                        // 'PI' inside the subquery WHERE.
                        piWhere = @"and item_no like @item_no ";
                    }
                }
                if (conditions.ContainsKey("branch_no"))
                {
                    string tempValue = conditions["branch_no"].ToString().Trim();
                    if (tempValue.Length > 0)
                    {
                        // AppendFormat fills piWhere in at once. piWhere holds only fixed text
                        // with parameter names and no braces, so the later string.Format over the
                        // whole statement sees no new placeholders.
                        piWhere += @"and branch_no like @branch_no ";
                    }
                }
                // Class levels are taken from prefixes of lengths 2, 4 and 6 of the item class
                // number; shorter numbers show blanks for the missing levels.
                sbSql.AppendFormat(@"left join t_bd_item_cls c1 on left(b.item_clsno, 2) = c1.item_clsno
left join t_bd_item_cls c2 on left(b.item_clsno, 4) = c2.item_clsno
left join t_bd_item_cls c3 on left(b.item_clsno, 6) = c3.item_clsno
left join t_bd_item_cls c4 on b.item_clsno = c4.item_clsno
left join (
  select a.item_no, a.branch_no, a.total_pi_qty, a.first_pi_date, a.total_pi_time, b.real_qty as last_pi_qty
  from (
    select item_no, branch_no,
    max(flow_id) as last_flow_id, count(distinct voucher_no) as total_pi_time,
    min(oper_date) as first_pi_date, sum(real_qty) as total_pi_qty
    from t_im_flow with(nolock)
    where trans_no = 'PI' {0}
    group by item_no, branch_no
  ) a
  inner join t_im_flow b with(nolock) on a.last_flow_id = b.flow_id
) pi on e.item_no = pi.item_no and e.branch_no = pi.branch_no
", piWhere);
            }
            // The first outer filter writes "where" and every later one writes "and"; adding a
            // filter must keep this hand-off.
            string second_where = "where";
            // These outer filters refer to g, s7 and h, so they must follow the left joins. AND
            // binds before OR, so the test reads sum_qty <> 0 or (sum_qty = 0 and stock <> 0). A
            // row with sum_qty 0 and stock 5 stays, and one with both at 0 is dropped. Unless
            // zero_sale is "1", no row is removed here.
            if (conditions.ContainsKey("zero_sale"))
            {
                string tempValue = conditions["zero_sale"].ToString().Trim();
                if (tempValue == "1")
                {
                    // With zero_sale set, rows with no net sales are kept only when they still
                    // hold stock.
                    sbSql.AppendFormat(@"{0} (e.sum_qty <> 0 or e.sum_qty = 0 and isnull(h.stock_qty, 0) <> 0) ", second_where);
                    second_where = "and";
                }
            }
            // g is left-joined, so a row without a branch price row has a NULL counter_id and
            // never matches @rm_counter, which is passed without a wildcard.
            if (conditions.ContainsKey("rm_counter") 
                && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                sbSql.AppendFormat(@"{0} g.counter_id = @rm_counter ", second_where);
                second_where = "and";
            }
            // ISNULL lets items with no supplier class, or no supplier row, be compared as empty
            // text against the prefix in @sup_area.
            if (conditions.ContainsKey("sup_area") 
                && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                sbSql.AppendFormat(@"{0} isnull(s7.supcust_clsno, '') like @sup_area ", second_where);
                second_where = "and";
            }

            // This collects the filters for the t_rm_daysum subquery. They act before grouping,
            // and the columns are unqualified because they name t_rm_daysum columns.
            StringBuilder sbSqlWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // GetParams gives @beginDate and @endDate their final values, with the end bound
                // widened to the end of the day or set to the supplied time.
                sbSqlWhere.Append(" AND oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(" AND oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no")
                  && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(" AND branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no")
                  && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(" AND item_no LIKE @item_no");
            }
            // The empty alias makes the branch grant refer to the unqualified branch_no of
            // t_rm_daysum. Its text is appended after "1=1", so it must begin with AND or be
            // empty.
            string strSqlBranch = GrantByBranch("", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbSqlWhere.Append(strSqlBranch);
            // The "1=1" base lets every collected filter start with AND; with no filters the
            // subquery gets no WHERE at all.
            var condition = sbSqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbSqlWhere.ToString()) : "";
            // Placeholder {0} receives the daily-summary WHERE clause (empty when no filter
            // applies) and {1} receives the supplier-name expression; any literal brace added to
            // the SQL text must be doubled or this Format call throws.
            var strSql = string.Format(sbSql.ToString(),condition, isSupVisible ? "dbo.fn_get_sup_name(b.main_supcust, 'S')" : "'****'");
            return strSql;
        }//GetSqlString



        /// <summary>
        /// These column names must match the aliases produced by the main query, including the two
        /// purchase-history columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Each name is summed again over the rows returned by the main query. Per-row ratios
            // such as real_sale_price and dct_rate, and the tax split columns, are not in this
            // list.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,
SUM(sum_amt) AS sum_amt,SUM(stock_qty) AS stock_qty,
SUM(ori_sale_amt) AS ori_sale_amt,SUM(total_pi_qty) AS total_pi_qty,
SUM(total_pi_time) AS total_pi_time";
        }

        /// <summary>
        /// Keys are result column names and values are their aggregate expressions. total_pi_qty
        /// and total_pi_time resolve in both modes because the select list always defines them.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>
            {
                { "sale_qty", new SumExpression("SUM(sale_qty)") },
                { "sale_amt", new SumExpression("SUM(sale_amt)") },
                { "ret_qty", new SumExpression("SUM(ret_qty)") },
                { "ret_amt", new SumExpression("SUM(ret_amt)") },
                { "giv_qty", new SumExpression("SUM(giv_qty)") },
                { "giv_amt", new SumExpression("SUM(giv_amt)") },
                { "pre_amt", new SumExpression("SUM(pre_amt)") },
                { "sum_qty", new SumExpression("SUM(sum_qty)") },
                { "sum_amt", new SumExpression("SUM(sum_amt)") },
                { "stock_qty", new SumExpression("SUM(stock_qty)") },
                { "total_pi_qty", new SumExpression("SUM(total_pi_qty)") },
                { "total_pi_time", new SumExpression("SUM(total_pi_time)") }
            };
        }//GetSumDictionary

        /// <summary>
        /// Group subtotals are formed per branch.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            // When subtotals are switched off, Query later removes rows whose branch_no contains
            // "小计".
            List<string> lsFields = new List<string>{
                "branch_no"
            };
            return lsFields;
        }

        protected override List<string> GetOrderByFields()
        {
            // No extra ordering fields are returned; GetDefaultSort supplies branch_no.
            List<string> lsFields = new List<string>();
            return lsFields;
        }

      

        /// <summary>
        /// Every parameter added here must match a placeholder emitted by GetSqlString under the
        /// same conditions, or execution fails on a missing or unused name.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ls = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate")
               && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // An unparsable begin date falls back to 1900-01-01, so the lower bound is
                // effectively open.
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    begin = beginDate.Value;
                }
                // @beginDate keeps the time part of the given value, so a date without a time
                // starts at midnight.
                ls.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                // Without a time argument, even an end date of today or later is widened to
                // 23:59:59 of that day. For example, an end date D at midnight becomes D 23:59:59.
                if (endDate.HasValue)
                {
                    // When the range reaches today and a server time is given, the end bound
                    // becomes that time instead of the end of the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //如果查询范围包含今天的数据，则从后台取今天的日期
                        end = time.Value;
                    }
                    else
                    {
                        //把结束日期加1天，减1秒 如:2015-05-30 ->2015-05-30 23:59:59
                        end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                // @endDate is added whenever the condition is non-empty, matching the filter
                // GetSqlString puts into the daily-summary WHERE.
                ls.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Most text filters get a trailing "%" so LIKE matches by prefix.
                ls.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("item_no")
                && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // One @item_no parameter covers both the daily-summary filter and, under the
                // customize setting, the purchase-history subquery, as @branch_no does.
                ls.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("item_subno")
                && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            // This must read the same value as GetSqlString did, or the numbered parameters will
            // not match the SQL.
            var stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            //小类
            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_quey_many_sel == "1")
                {
                    // The plain @item_clsno parameter is added even in multi-select mode, where
                    // the SQL uses only the numbered ones.
                    ls.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                    var arraylsItem_clsnos = conditions["item_clsno"].ToObject<string>().Trim().Split(';');
                    for (int k = 0; k < arraylsItem_clsnos.Length; k++)
                    {
                        // Example: "01;02" adds @item_clsno_0 = "01%" and @item_clsno_1 = "02%".
                        // Parts keep any spaces around the ';', so "01; 02" gives " 02%".
                        ls.Add(new SqlParameter("@item_clsno_" + k, arraylsItem_clsnos[k] + "%"));
                    }
                }
                else
                {
                    ls.Add(new SqlParameter("@item_clsno",  conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                if (stock_quey_many_sel == "1")
                {
                    // As with classes, the plain @item_brand is added alongside the numbered ones
                    // in multi-select mode.
                    ls.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    var arraylsItem_brands = conditions["item_brand"].ToObject<string>().Trim().Split(';');
                    for (int k = 0; k < arraylsItem_brands.Length; k++)
                    {
                        ls.Add(new SqlParameter("@item_brand_" + k, arraylsItem_brands[k] + "%"));
                    }
                }
                else if (brand_one_level_6bit == "1")
                {
                    // In exact mode the value goes in unchanged, to match the equality test in
                    // GetSqlString.
                    ls.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    ls.Add(new SqlParameter("@item_brand",  conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no")
                && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("branch_clsno")
                && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("divOrganizationType")
                && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The divOrganizationType condition feeds @trade_type, which is compared exactly
                // against the trade_type of branches.
                ls.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("combine_sta")
               && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // The value is passed without "%", so the LIKE in GetSqlString matches it as
                // given.
                ls.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no")
               && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id")
             && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year")
             && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rm_counter")
                && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // The value is compared by equality with g.counter_id, so no wildcard is added.
                ls.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sup_area")
                && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@sup_area", conditions["sup_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("fabric_id")
                && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                // The condition key fabric_id becomes @fabric_no, the name GetSqlString uses.
                ls.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id")
                && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id")
                && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("build_bdate")
                && !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                var build_bdate = ((object)conditions["build_bdate"]).ToString().Trim();
                DateTime dtSta = new DateTime(1900, 1, 1);
                // If parsing fails TryParse resets dtSta to DateTime.MinValue, not 1900-01-01.
                DateTime.TryParse(build_bdate, out dtSta);
                // .Date strips any time part, so the lower bound starts at midnight of the given
                // day.
                ls.Add(new SqlParameter("@build_bdate", dtSta.Date));
            }
            if (conditions.ContainsKey("build_edate")
                && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {
                var build_edate = ((object)conditions["build_edate"]).ToString().Trim();
                DateTime dtEnd = new DateTime(9999, 1, 1);
                // A failed parse likewise leaves DateTime.MinValue here, which is then set to
                // 23:59:59 of that day.
                DateTime.TryParse(build_edate, out dtEnd);
                // Any parsed time is replaced by 23:59:59 of the same day, so "D 08:00" becomes "D
                // 23:59:59" and the whole end day is included.
                dtEnd = new DateTime(dtEnd.Year,dtEnd.Month,dtEnd.Day,23,59,59);
                ls.Add(new SqlParameter("@build_edate", dtEnd));
            }

            // Adds the parameters for exact-match fields after the prefix parameters.
            this.FilterExactQueryFields(conditions, ls);

            return ls;
        }

        /// <summary>
        /// The default sort column is branch_no, which is also the subtotal grouping field.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }



        /// <summary>
        /// Delegates the query to the base service, then applies the hasSum switch to the returned
        /// list in place.
        /// </summary>
        public override List<Rtm.RptSaleAnalysisItemDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var list = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo,time);
            // Subtotals stay in by default; only an explicit hasSum other than "1" removes them.
            bool hasSum = (conditions.ContainsKey("hasSum") && conditions["hasSum"] != null) ? conditions["hasSum"].ToObject<string>() == "1" : true;
            // With hasSum "0", each row whose branch_no contains "小计" is removed and all other
            // rows stay. A row with a null branch_no is never removed.
            if (!hasSum)
            {
                //不合计 直接移除数据
                list.RemoveAll(t=> t.branch_no != null && t.branch_no.Contains("小计"));
            }

            return list;
        }
    }
}
