/*
 * Builds the SQL, parameters and totals settings for a per-item, per-branch sales analysis report,
 * supplied to BaseGroupReportAppService through its overrides. GetSqlString nets daily sales rows
 * into quantities and amounts per item and branch, joins item, branch, price, stock and code
 * tables, and adds a filter only for a condition that is present and non-blank. GetParams must add
 * a parameter of the matching name under the same test for each such filter. Two system settings
 * change the SQL shape: a customization flag adds class-level and purchase-history columns, and a
 * multi-select flag turns class and brand filters into OR lists of prefix matches. The totals list
 * and totals dictionary name the summed columns, and Query drops subtotal rows when the caller
 * turns sums off.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商品销售分析
    /// </summary>
    public class RptSaleAnalysisItemNoGroupAppService : BaseGroupReportAppService<RptSaleAnalysisItemDTO>
    {
        /// <summary>
        /// Builds the SQL in two stages: the builder holds {0} for the daily-summary WHERE text and
        /// {1} for the supplier-name expression, and string.Format fills both only at the end,
        /// after the WHERE text is assembled in a separate builder. Item and branch filters are
        /// appended right after their inner joins, so they become extra ON conditions; the order of
        /// appends decides which join a clause belongs to.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The customization setting changes both the closing select columns and the extra
            // joins further down, so the two isCustomize blocks must stay in agreement.
            bool isCustomize = this._sysSetSrv.GetSystemValByVarId("ixsavel_customize") == "1"; //是否是特殊客户定制
            var branchSrv = new BranchService();
            bool branchSupFlag = false;

            // Supplier names are shown only for branch number "0000" or when the branch service
            // returns "1" for this branch; otherwise {1} becomes the literal '****', so every row
            // shows a masked name.
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                branchSupFlag = true;
            }

            StringBuilder strSql = new StringBuilder();
            // Pretax amount is sum_amt / (1 + sale_tax), and tax is the remainder. A null sale_tax
            // is treated as 0, so 80 with a null rate gives not_tax_amt 80
            // and tax_amt 0. The braces {0} and {1} are string.Format slots, so literal braces
            // must not be added to this SQL.
            strSql.Append(@"select b.item_name as item_name, 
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
b.item_subno, {1} as sup_name,
t_bd_branch_info.branch_name,
round(isnull(e.sum_amt/(1 + isnull(b.sale_tax,0)),0),4) as not_tax_amt,
round(e.sum_amt - (isnull(e.sum_amt/(1 + isnull(b.sale_tax,0)),0)),4) as tax_amt,
b.sale_tax  ,     
isnull(h.stock_qty,0) as stock_qty,
fa.fabric_name, pf.price_feature_name, ag.age_name,
e.*,
");

            //特殊报表处理
            if (isCustomize)
            {
                // Splits the class code into levels by prefix length, matching the c1 to c4 joins
                // below: for class 010203, first_cls is the name of 01, second_cls of 0102, and
                // third_cls and last_cls both of 010203. For a two-character code such as 01,
                // second_cls and third_cls are empty strings. This list has no trailing comma
                // because it closes the select list.
                strSql.Append(@"c1.item_clsname as first_cls,
case when len(b.item_clsno) > 2 then c2.item_clsname else '' end as second_cls,
case when len(b.item_clsno) > 4 then c3.item_clsname else '' end as third_cls,
c4.item_clsname as last_cls,
isnull(pi.total_pi_qty, 0) as total_pi_qty, pi.first_pi_date,
isnull(pi.last_pi_qty, 0) as last_pi_qty, isnull(pi.total_pi_time, 0) as total_pi_time
");
            }
            else
            {
                // Without customization the purchase columns are constants, so totals over
                // total_pi_qty and total_pi_time still find a column; first_cls, last_pi_qty and
                // the other customized columns are not returned in this mode.
                strSql.Append("0.00 as total_pi_qty, 0 as total_pi_time ");
            }

            // Subquery e nets the daily summary per item and branch. With sales 10, returns 2 and
            // gifts 1, sum_qty is 10 - 2 + 1 = 9, while sum_amt subtracts only the return amount,
            // so 100 sold and 20 returned gives 80 and gift amounts do not reduce it. {0} receives
            // the WHERE text from condition2, so those filters cut rows before grouping.
            strSql.Append(@"from (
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
            // Everything appended from here up to the branch join extends this ON clause, so an
            // item that fails any of those clauses drops its sales rows from the report.
            strSql.Append(" inner join t_bd_item_info b on e.item_no = b.item_no ");

            // Whatever text GrantByClass and GrantByBrand return is appended at this point, so it
            // becomes part of the item join's ON clause, using alias b.
            string strUserItemClsGrant = this.GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strSql.Append(strUserItemClsGrant);

            string strUserItemBrandGrant = this.GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strSql.Append(strUserItemBrandGrant);

            // Each optional filter is added only when the key exists and its trimmed value is
            // non-empty; GetParams applies the same test before adding the parameter, so changing
            // one side alone leaves a referenced parameter undeclared.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // year_no is a prefix match because GetParams appends '%' to the value.
                strSql.Append(" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                strSql.Append(" AND  (b.season_no = @season_id)");
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // The creation time is formatted as yyyy-mm-dd (style 23) and matched by prefix,
                // so a year alone matches every day in that year.
                strSql.Append(" AND CONVERT(VARCHAR(15), b.newprod_tiem, 23) like @online_year");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                strSql.Append(" AND b.item_subno LIKE @item_subno");
            }
            //* 商品支持多条件查询 *//
            string sys_sale_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");//系统参数：是否支持多条件查询
            // With the multi-select setting at "1", the class value is split on ';' into OR'd
            // prefix matches: for "01;02" this appends AND ( b.item_clsno like @item_clsno_0 or
            // b.item_clsno like @item_clsno_1), and GetParams binds 01% and 02% to those names.
            // Otherwise a single prefix LIKE is used.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (sys_sale_quey_many_sel == "1")
                {
                    //多条件筛选
                    string strFilterCondition = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] arrFilter = strFilterCondition.Split(';');
                    string strFilterValues = "";
                    // Split returns at least one element for any string, so this test holds for
                    // every non-empty value; an empty segment, such as one after a trailing ';',
                    // gets the pattern '%'.
                    if (arrFilter != null && arrFilter.Length > 0)
                    {
                        for (int i = 0; i < arrFilter.Length; i++)
                        {
                            // Only the first term lacks a leading or, so the parenthesized group
                            // stays valid for any count of terms.
                            if (i == 0)
                            {
                                strFilterValues = strFilterValues + " b.item_clsno like @item_clsno_" + i;
                            }
                            else
                            {
                                strFilterValues = strFilterValues + "  or b.item_clsno like @item_clsno_" + i;
                            }

                        }
                        strSql.Append(" AND ( " + strFilterValues + ") ");
                    }
                }
                else
                {
                    strSql.Append(" AND b.item_clsno LIKE @item_clsno");
                }

            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand matching has three forms, checked in this order: the multi-select OR list
                // of prefix matches, then exact equality when brand_one_level_6bit is "1", else a
                // single prefix LIKE. GetParams makes the same choice to decide whether '%' is
                // appended.
                string sys_sale_Flag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                //* 商品支持多条件查询 *//
                if (sys_sale_quey_many_sel == "1")
                {
                    //多条件筛选
                    string strFilterCondition = conditions["item_brand"].ToObject<string>().Trim();
                    string[] arrFilter = strFilterCondition.Split(';');
                    string strFilterValues = "";
                    if (arrFilter != null && arrFilter.Length > 0)
                    {
                        for (int i = 0; i < arrFilter.Length; i++)
                        {
                            if (i == 0)
                            {
                                strFilterValues = strFilterValues + " b.item_brand like @item_brand_" + i;
                            }
                            else
                            {
                                strFilterValues = strFilterValues + "  or b.item_brand like @item_brand_" + i;
                            }

                        }
                        strSql.Append(" AND ( " + strFilterValues + ") ");
                    }
                }
                else if (sys_sale_Flag == "1")
                {
                    strSql.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    strSql.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strSql.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // GetParams adds no '%' for combine_sta, so this LIKE matches the whole value
                // unless the value itself holds wildcards.
                strSql.Append(" AND b.combine_sta LIKE @combine_sta");
            }

            //面料类型
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                // The condition key fabric_id feeds parameter @fabric_no, and pricefea_id below
                // feeds @price_property; because key and parameter names differ, both methods must
                // be changed together.
                strSql.Append(" AND b.fabric_no = @fabric_no ");
            }

            //价格属性
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                strSql.Append(" AND b.price_property = @price_property ");
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                strSql.Append(" AND b.age_id = @age_id ");
            }

            //建档开始时间
            if (conditions.ContainsKey("build_bdate") && !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                // Creation-date bounds are inclusive: GetParams sends the start as midnight and
                // the end as 23:59:59 of its day.
                strSql.Append(" AND b.build_date >= @build_bdate ");
            }

            //建档结束时间
            if (conditions.ContainsKey("build_edate") && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {
                strSql.Append(" AND b.build_date <= @build_edate ");
            }
            // Clauses appended right after this inner join filter branches in its ON clause, so
            // rows for branches that fail them are removed.
            strSql.Append(" inner join t_bd_branch_info on t_bd_branch_info.branch_no = e.branch_no ");

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL makes a branch with no class code compare as an empty string, which never
                // matches a non-empty class prefix.
                strSql.Append(" AND ISNULL(t_bd_branch_info.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps rows whose first four branch characters equal a branch number of the
                // requested trade type, passed as @trade_type.
                strSql.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            // These are all left joins, so missing brand, season, class, code, supplier, price,
            // stock or purchase data gives NULL columns instead of dropping sales rows. Price g is
            // read for the first four characters of the branch number, and stock h is summed per
            // item and branch first, so several stock rows do not multiply a sales row.
            strSql.Append(@"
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
left join t_im_last_record r on b.item_no=r.item_no and r.branch_no=e.branch_no and r.trans_no='PI'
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

            //特殊报表处理
            if (isCustomize)
            {
                // The customized purchase subquery filters t_im_flow only by item and branch
                // prefix, not by the report dates, so its totals cover every 'PI' flow row for
                // that item and branch.
                string condition = string.Empty;
                //独有参数
                if (conditions.ContainsKey("item_no"))
                {
                    // This reuses the @item_no and @branch_no parameters that GetParams adds for
                    // the daily-summary filter under the same non-empty test.
                    string item_no = conditions["item_no"].ToString().Trim();
                    if (item_no.Length > 0)
                    {
                        // Each clause starts with and because it follows trans_no = 'PI' in the
                        // subquery; the branch clause is concatenated so both can apply.
                        condition = "and item_no like @item_no ";
                    }
                }
                if (conditions.ContainsKey("branch_no"))
                {
                    string branch_no = conditions["branch_no"].ToString().Trim();
                    if (branch_no.Length > 0)
                    {
                        condition += "and branch_no like @branch_no ";
                    }
                }

                // AppendFormat fills {0} here, so this text carries no placeholder into the final
                // format. In pi, a counts distinct vouchers, takes the earliest date, sums
                // quantities and keeps the highest flow_id, then joins back on that flow_id to
                // read the latest flow row's quantity as last_pi_qty. The inner alias b means
                // t_im_flow only inside this subquery.
                strSql.AppendFormat(
    @"left join t_bd_item_cls c1 on left(b.item_clsno, 2) = c1.item_clsno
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
) pi on b.item_no = pi.item_no and e.branch_no = pi.branch_no
", condition);
            }


            // strWhere starts as where and switches to and after the first clause, so any subset
            // of the three filters below forms one valid WHERE clause.
            string strWhere = "where";
            if (conditions.ContainsKey("zero_sale"))
            {
                string zero_sale = conditions["zero_sale"].ToString().Trim();
                if (zero_sale == "1")
                {
                    // SQL gives AND precedence over OR, so this keeps rows with non-zero net
                    // quantity, or zero net quantity but non-zero stock; only rows with both zero
                    // are dropped. Any zero_sale value other than "1" keeps them.
                    strSql.AppendFormat("{0} (e.sum_qty <> 0 or e.sum_qty = 0 and isnull(h.stock_qty, 0) <> 0) ", strWhere);
                    strWhere = "and";
                }
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // The counter comes from price row g, so once this filter is set, a row without a
                // matching branch price has a NULL counter_id and is excluded.
                strSql.AppendFormat("{0} g.counter_id = @rm_counter ", strWhere);
                strWhere = "and";
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                // A missing supplier compares as an empty string and so fails any non-empty
                // supplier class prefix.
                strSql.AppendFormat("{0} isnull(s7.supcust_clsno, '') like @sup_area ", strWhere);
                strWhere = "and";
            }

            // Each fragment built here starts with AND so it can follow the WHERE 1=1 inserted
            // below.
            StringBuilder condition2 = new StringBuilder();//过滤日汇总表的语句
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition2.Append(" AND oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition2.Append(" AND oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condition2.Append(" AND branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                condition2.Append(" AND item_no LIKE @item_no");
            }
            // The alias is empty because branch_no here belongs to the unaliased daily-summary
            // table inside subquery e.
            string stringOperGrant = this.GrantByBranch("", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            condition2.Append(stringOperGrant);
            // WHERE 1=1 is inserted only when some fragment exists: with beginDate and item_no set
            // the text is WHERE 1=1 AND oper_date >= @beginDate AND item_no LIKE @item_no, and
            // with nothing set {0} becomes empty and every daily row is grouped.
            condition2 = condition2.Length > 0 ? condition2.Insert(0, " WHERE 1=1 ") : condition2;

            // {0} takes condition2's text and {1} the supplier-name function call or the masked
            // literal chosen above.
            string sql = string.Format(strSql.ToString(), condition2, branchSupFlag ? "dbo.fn_get_sup_name(b.main_supcust, 'S')" : "'****'");
            return sql;
        }
        /// <summary>
        /// 获取总合计项字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // These aliases name columns of the report select and must stay aligned with
            // GetSumDictionary.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,
SUM(sum_amt) AS sum_amt,SUM(stock_qty) AS stock_qty,
SUM(total_pi_qty) AS total_pi_qty,SUM(total_pi_time) AS total_pi_time";
        }
        /// <summary>
        /// 获取总合计项字典
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Holds the same twelve totals as GetSumSqlString, keyed by output column; a column
            // added to one list needs a matching entry in the other.
            return new Dictionary<string, SumExpression>(){
                {"sale_qty", new SumExpression("SUM(sale_qty)")},{"sale_amt", new SumExpression("SUM(sale_amt)")},
                {"ret_qty", new SumExpression("SUM(ret_qty)")},{"ret_amt", new SumExpression("SUM(ret_amt)")},
                {"giv_qty", new SumExpression("SUM(giv_qty)")},{"giv_amt", new SumExpression("SUM(giv_amt)")},
                {"pre_amt", new SumExpression("SUM(pre_amt)")},{"sum_qty", new SumExpression("SUM(sum_qty)")},
                {"sum_amt", new SumExpression("SUM(sum_amt)")},{"stock_qty", new SumExpression("SUM(stock_qty)")},
                {"total_pi_qty", new SumExpression("SUM(total_pi_qty)")},{"total_pi_time", new SumExpression("SUM(total_pi_time)")}
            };
        }
        /// <summary>
        /// 获取分组依据字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            // branch_no is the only grouping field; Query later drops rows whose branch_no
            // contains 小计 when sums are turned off.
            List<string> groupFields = new List<string>()
            {
                "branch_no"
            };
            return groupFields;
        }
        /// <summary>
        /// 获取排序依据字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetOrderByFields()
        {
            // No extra ordering fields; GetDefaultSort supplies branch_no.
            List<string> orderFields = new List<string>{
            };
            return orderFields;
        }
        /// <summary>
        /// Adds one SqlParameter for each placeholder GetSqlString can emit, under the same
        /// key-present and non-blank test, appending '%' wherever the SQL uses LIKE as a prefix
        /// match. When time is given, it replaces the end-of-day bound for an end date of today or
        /// later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParameter = new List<SqlParameter>();//要返回的语句

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A beginDate that converts to null falls back to a fixed far-past value, so the
                // >= bound still has a value.
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                DateTime b = new DateTime(1900, 01, 1, 00, 00, 00);
                if (begin.HasValue)
                {
                    b = begin.Value;
                }
                sqlParameter.Add(new SqlParameter("@beginDate", b));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                // An end date before today is moved to 23:59:59 of that day so the whole day
                // counts, assuming the value has no time part. An end date of today or later uses
                // time when it is supplied, and otherwise the same end-of-day rule. A null
                // conversion keeps the far-future default.
                DateTime e = new DateTime(9999, 01, 1, 00, 00, 00);
                if (end.HasValue)
                {
                    if (DateTime.Compare(end.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        e = time.Value;
                    }
                    else
                    {
                        e = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParameter.Add(new SqlParameter("@endDate", e));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' makes branch and item values prefix matches, and these two
                // parameters also serve the customized purchase subquery.
                sqlParameter.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParameter.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParameter.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            /* 商品支持多条件查询 */
            string sys_sale_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");//系统参数：是否支持多条件查询
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (sys_sale_quey_many_sel == "1")
                {
                    // Each split segment gets its own numbered parameter with '%' appended; Split
                    // returns segments in the same order in both methods, so item_clsno_0,
                    // item_clsno_1 and so on line up with the SQL terms.
                    sqlParameter.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim())); //多条件筛选不走链接形式
                    string[] arrFilter = conditions["item_clsno"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < arrFilter.Length; i++)
                    {
                        sqlParameter.Add(new SqlParameter("@item_clsno_" + i, arrFilter[i] + "%"));
                    }
                }
                else
                {
                    sqlParameter.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }

            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Mirrors the brand choice in GetSqlString: numbered prefix parameters in
                // multi-select mode, the bare value for exact match when brand_one_level_6bit is
                // "1", otherwise the value plus '%'.
                string sys_sale_Flag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                /* 商品支持多条件查询 */
                if (sys_sale_quey_many_sel == "1")
                {
                    sqlParameter.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    string[] arrFilter = conditions["item_brand"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < arrFilter.Length; i++)
                    {
                        sqlParameter.Add(new SqlParameter("@item_brand_" + i, arrFilter[i] + "%"));
                    }
                }
                else if (sys_sale_Flag == "1")
                {
                    sqlParameter.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParameter.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParameter.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParameter.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The divOrganizationType key supplies @trade_type for the branch trade-type
                // subquery.
                sqlParameter.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                sqlParameter.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            this.FilterExactQueryFields(conditions, sqlParameter);
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // year_no and online_year get '%' so they match from the start of the stored or
                // formatted value, while season_id must match exactly.
                sqlParameter.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sqlParameter.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                sqlParameter.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                sqlParameter.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                sqlParameter.Add(new SqlParameter("@sup_area", conditions["sup_area"].ToObject<string>().Trim() + "%"));
            }

            //面料类型
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                // Key and parameter names differ here, matching the clauses written in
                // GetSqlString.
                sqlParameter.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }

            //价格属性
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                sqlParameter.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                sqlParameter.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }

            //建档开始时间
            if (conditions.ContainsKey("build_bdate") && !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                var build_bdate = conditions["build_bdate"].ToString().Trim();
                DateTime bbd = new DateTime(1900, 1, 1);
                // If parsing fails, TryParse sets bbd to DateTime.MinValue, replacing its initial
                // value. Only the date part is sent, so the start bound is midnight.
                DateTime.TryParse(build_bdate, out bbd);

                sqlParameter.Add(new SqlParameter("@build_bdate", bbd.Date));
            }

            //建档结束时间
            if (conditions.ContainsKey("build_edate") && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {

                var build_edate = conditions["build_edate"].ToString().Trim();
                DateTime bed = new DateTime(9999, 1, 1);
                DateTime.TryParse(build_edate, out bed);
                // Rebuilding the value at 23:59:59 of the parsed day lets items created at any
                // time that day pass the <= test; a failed parse leaves DateTime.MinValue as the
                // day used.
                bed = new DateTime(bed.Year, bed.Month, bed.Day, 23, 59, 59);
                sqlParameter.Add(new SqlParameter("@build_edate", bed));
            }
            this.FilterExactQueryFields(conditions, sqlParameter);
            return sqlParameter;
        }
        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The default sort matches the single grouping field.
            return "branch_no";
        }
        public override List<RptSaleAnalysisItemDTO> Query(Dictionary<int, object> mapping, int? pageIndex,
            int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The base query runs first; the sum filter below then works on the returned rows in
            // memory.
            var query = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId,
                currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            //设置是否显示出合计的参数
            var hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            
            if (!hasSum)
            {
                // Rows with a null branch_no are kept; only those whose branch_no contains 小计 are
                // removed.
                query.RemoveAll(x => x.branch_no != null && x.branch_no.Contains("小计"));
            }

            return query;
        }
    }
}
