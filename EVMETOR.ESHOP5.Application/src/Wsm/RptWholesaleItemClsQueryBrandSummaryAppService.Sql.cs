/*
 * Builds the SQL text and parameters for a report that totals approved wholesale sales and returns
 * per item brand and per customer. GetSqlString assembles a grouped SELECT over sheet masters, a
 * reshaped set of sheet-detail rows and item info, then adds optional user filters,
 * branch-permission clauses and item-permission clauses. GetParams supplies the SqlParameter
 * values for those optional filters, testing each condition key the same way GetSqlString does, so
 * a placeholder such as @branch_no appears in the SQL only when its parameter is also supplied.
 * RptWholesaleItemClsQueryBrandSummaryDTO has one property for each column alias the report shows.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptWholesaleItemClsQueryBrandSummaryAppService : BaseReportAppService<RptWholesaleItemClsQueryBrandSummaryDTO>
    {
        #region UI通过条件重写获得Sql语句和条件参数

        /// <summary>
        /// Returns the full query with the {0} placeholder replaced by a WHERE clause that ends in
        /// GROUP BY item_brand, supcust_no. The base class calls this with the operator's login
        /// context, and that context decides which branch and item restrictions are added. Every
        /// added clause begins with AND, so it can follow the fixed "WHERE 1=1" prefix in any
        /// combination.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Sales ('SO') count as positive and returns ('RI') as negative. sml_real_qty nets
            // sales against returns, including gift send_qty, and return_qty and return_amt are
            // flipped by -1. Cost uses the row's cost_price and falls back to dbo.fn_get_avg_cost
            // for the item and branch when cost_price is null. sub_tax_amt divides each amount by
            // (1 + tax), so 113 at tax 0.13 gives 100, and tax_amt is sml_sub_amt minus that, here
            // 13. In the derived detail table, a component item of a combsplit whose combined item
            // has combine_sta '4' is reported as the combined item. Its quantities are divided by
            // item_qty and its price multiplied by it: 12 units at 2.00 with item_qty 6 become 2
            // units at 12.00, and the amount stays 24.
            string sql = @" 
              SELECT item_brand, 
					
                    (select item_brandname from t_bd_item_brand 
                    where t_bd_item_brand.item_brand = a.item_brand) as item_brandname,---品牌名称
                    t_wm_sheet_master.supcust_no as supcust_no,---客户编码
                    (select sup_name from t_bd_supcust_info 
                    where t_bd_supcust_info.supcust_no = t_wm_sheet_master.supcust_no and supcust_flag='C') as sup_name,---客户名称
                    sum(case t_wm_sheet_master.trans_no when 'SO' 
                    then t_wm_sheet_detail.real_qty else 0 end) as real_qty,  ----销售数量 
                    (sum(case t_wm_sheet_master.trans_no when 'SO' 
                    then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)-
                    sum(case t_wm_sheet_master.trans_no when 'RI'
                    then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)) as sml_real_qty, --小计数量
                    sum(case t_wm_sheet_master.trans_no when 'RI'
                    then t_wm_sheet_detail.real_qty else 0 end)*-1 as return_qty,   ---退货数量
                    sum(case t_wm_sheet_master.trans_no 
                    when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ) as sub_amt, ---销售金额 
                     (sum(case t_wm_sheet_master.trans_no 
                    when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                    sum(case t_wm_sheet_master.trans_no 
                    when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )) as sml_sub_amt, ---小计金额

                    sum(case t_wm_sheet_master.trans_no 
                    when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )*-1 as 
                    return_amt  ,---退货数量
                    sum(case t_wm_sheet_master.trans_no when 'SO' then isnull(t_wm_sheet_detail.send_qty,0) else isnull(t_wm_sheet_detail.send_qty,0)*-1 end) as send_qty,---赠送数量  
                    sum(case t_wm_sheet_master.trans_no when 'SO' then isnull(t_wm_sheet_detail.send_qty,0) * t_wm_sheet_detail.valid_price  else isnull(t_wm_sheet_detail.send_qty,0)*t_wm_sheet_detail.valid_price *-1  end ) as send_amt,  --赠送金额

                    sum(case t_wm_sheet_master.trans_no when 'SO' then (isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))) when 'RI' then -(isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))) else 0 end ) as cost_amt,  --成本金额
                    sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail.sub_amt - isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))) ) as avg_amt, 
                 

                    sum(case when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='SO' 
                    then t_wm_sheet_detail.real_qty else 0 end ) as reverse_so_qty ,
                    sum(case when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='SO'
                    then t_wm_sheet_detail.real_qty * valid_price  else 0 end ) as reverse_so_amt ,
                    sum(case when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='RI' 
                    then t_wm_sheet_detail.real_qty else 0 end )*-1 as reverse_ri_qty, 
                    sum(case when t_wm_sheet_master.trans_no ='CO'
                     and left(t_wm_sheet_master.voucher_no,2)='RI' then 
                    t_wm_sheet_detail.real_qty * valid_price  else 0 end )*-1 as reverse_ri_amt, 
                    sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail.real_qty * 
                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax)
                    when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail.real_qty * 
                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax) * -1
                    when t_wm_sheet_master.trans_no ='CO' and 
                    left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                    t_wm_sheet_detail.tax)
                    when t_wm_sheet_master.trans_no ='CO' and 
                    left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                    t_wm_sheet_detail.tax) * -1
                    else 0 end) as sub_tax_amt,----不含税售价金额
                    ((sum(case t_wm_sheet_master.trans_no 
                    when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                    sum(case t_wm_sheet_master.trans_no 
                    when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ))-
                    (sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail.real_qty * 
                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax)
                    when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail.real_qty * 
                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax) * -1
                    when t_wm_sheet_master.trans_no ='CO' and 
                    left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                    t_wm_sheet_detail.tax)
                    when t_wm_sheet_master.trans_no ='CO' and 
                    left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                    t_wm_sheet_detail.tax) * -1
                    else 0 end))) as tax_amt---税额
                    FROM t_bd_item_info as a,   
(select w.come_num,w.cost_price,w.flow_id,w.large_qty,w.memo,w.num1,w.order_qty,w.orgi_price,
                      w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty,
                      w.sale_price,
                      w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,
                      w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,
                      isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no
                    		where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_wm_sheet_detail w) t_wm_sheet_detail,
                    --t_wm_sheet_detail,   
                    t_wm_sheet_master  
            {0}";
            // Every path appends at least these join and status clauses, so sbWhere is never empty
            // by the time the WHERE text is built.
            StringBuilder sbWhere = new StringBuilder();
            // The FROM list uses comma joins, so these two equalities are the only join
            // conditions. Removing either one would produce a cross product.
            sbWhere.Append(" AND t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no ");
            sbWhere.Append(" AND a.item_no = t_wm_sheet_detail.item_no");
            // The query keeps only sales and return sheets. The trans_no = 'CO' branches in the
            // SELECT are tested against rows already limited by this clause.
            sbWhere.Append(" AND ( t_wm_sheet_master.trans_no = 'SO' or t_wm_sheet_master.trans_no = 'RI')");
            // Only sheets with approve_flag '1' are counted.
            sbWhere.Append(" AND t_wm_sheet_master.approve_flag='1'");
            // Each optional filter is added only when the key exists and its trimmed text is
            // non-empty. The same test in GetParams decides whether the matching parameter is
            // created.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The lower bound compares work_date against the parameter that GetParams builds
                // from beginDate.
                sbWhere.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The upper bound uses the @endDate value that GetParams adjusts to the end of the
                // chosen day or to the supplied time.
                sbWhere.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends '%' to the value, so this LIKE is a prefix match: "01" matches
                // every branch_no starting with 01.
                sbWhere.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Like branch_no, this is a prefix match on the customer code through the trailing
                // '%' added in GetParams.
                sbWhere.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                // The filter keeps sheets whose customer has flag 'C' and a class code starting
                // with the given prefix.
                sbWhere.Append(" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // The first four characters of the sheet's branch_no must name a branch whose
                // branch_clsno starts with the given area prefix.
                sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
            }
            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<string>().Trim()))
            {
                // The brand filter applies to the item master row joined as "a", not to any column
                // of the detail row.
                sbWhere.Append(" AND a.item_brand like @brand_no");
            }
            if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty(conditions["ddlSheetType"].ToObject<string>().Trim()))
            {
                // The prefix match is on the sheet type. Base clause 103 still limits the result
                // to 'SO' and 'RI' whatever value is given here.
                sbWhere.Append(" AND t_wm_sheet_master.trans_no like @ddlSheetType ");
            }
            #region 营业机构权限控制
            // The branch list comes from the base class, and the branches below insert it into the
            // SQL text exactly as it is returned, without a parameter.
            string branch_nos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch clause at all. Every other operator falls into one of
            // the three cases below, keyed on currentBranchNo and isAreaLogin.
            if (currentOperId != "1001")//不是系统管理员需要权限控制
            {
                // The operator is logged in at a specific branch. The comparison uses the first
                // four characters of the sheet's branch_no, which is the level at which branches
                // are compared here.
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(branch_nos))
                    {
                        // For a branch header, the clause admits branches whose branch_header
                        // equals the granted value, plus the branch itself when its trade_type is
                        // '1'.
                        if (IsBranchHeader(currentBranchNo))//如果登陆人是网点负责人，需要连同网点负责人的自营或门店一起控制，因为网点负责人的后点其实是在登陆人的网点下面
                        {
                            sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branch_nos + " or (trade_type = '1' and branch_no =" + branch_nos + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + branch_nos);
                        }
                    }
                    else
                    {
                        // An empty grant adds "1=2", so the query still runs but returns no rows.
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!String.IsNullOrEmpty(branch_nos))
                    {
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + branch_nos + ")");
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!String.IsNullOrEmpty(branch_nos))
                    {
                        // The clause removes any branch with a header other than '0000' and any
                        // branch with trade_type '1'.
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            #region 单品权限配置
            DataRightType dataRightType = new DataRightType();
            string strdataright;
            // Item-level restriction applies only when this system switch is on. When it is off,
            // this whole region adds nothing.
            bool priceAut = UsePriceDataAuthorization();///是否使用单品权限控制的标示
            // Besides the result, this call supplies the right type and strdataright, the text
            // list spliced into the IN clauses below.
            bool singeAut = CheckDataGrant(currentOperId, out dataRightType, out strdataright);///查询是否有为该操作员设置单品权限控制
            if (priceAut)///如果设置了单品权限控制的配置
            {
                if (singeAut)///如果设置为//操作员权限
                {
                    // A Brand or Class right adds a filter. Any other DataRightType value adds no
                    // item clause, even though the operator has a grant.
                    if (dataRightType == DataRightType.Brand)
                    {
                        // The "brand_one_level_6bit" setting, which defaults to "0", chooses
                        // between exact brand matching and prefix matching.
                        string one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                        if (one_level == "1")
                        {
                            // With the setting at "1", each brand must appear in the granted list
                            // exactly.
                            sbWhere.AppendFormat(" AND (a.item_brand IN({0})) ", strdataright); //6bit货号品牌权限
                        }
                        else
                        {
                            // Otherwise a brand passes when its first two or its first one
                            // characters are in the list, so a grant of "1" admits brands "1",
                            // "10" and "1A".
                            sbWhere.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", strdataright); //普通货号品牌权限
                        }
                    }
                    else if (dataRightType == DataRightType.Class)
                    {
                        // Class rights use the same one- and two-character prefix test on
                        // item_clsno.
                        sbWhere.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", strdataright); //类别权限
                    }
                }
                else
                {
                    // With the switch on but no grant for this operator, "1=2" blocks every row.
                    sbWhere.Append(" AND 1=2");///如果操作员没有配置单品权限则锁死
                }
            }
            #endregion

            // GROUP BY goes into sbWhere last, so it lands after all filters once the text is
            // placed into {0}. Any clause appended after this line would end up after GROUP BY and
            // break the SQL.
            sbWhere.Append(@"  group by a.item_brand,
                         t_wm_sheet_master.supcust_no");

            // Because sbWhere always holds the base clauses, this always produces "WHERE 1=1"
            // followed by the collected clauses.
            string strWhere = sbWhere.Length > 0 ? String.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            sql = string.Format(sql, strWhere);
            return sql;
        }

        /// <summary>
        /// Builds one SqlParameter per condition that passes the same present-and-non-blank test
        /// used in GetSqlString. The time argument, when given, becomes the end bound for ranges
        /// that reach today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the text does not convert to a date value, the lower bound falls back to
                // 1900-01-01.
                var startTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime d_beginDate = new DateTime(1900, 1, 1, 0, 0, 0); //表头时间
                if (startTime != null)
                {
                    d_beginDate = (DateTime)startTime;
                }
                parameters.Add(new SqlParameter("@beginDate", d_beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A null conversion leaves the upper bound at 9999-01-01.
                var endtTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime d_endDate = new DateTime(9999, 1, 1, 0, 0, 0);  //表头时间
                if (endtTime != null)
                {
                    // An end date of today or later uses the caller's time when one is given. Any
                    // other end date is stretched to 23:59:59 of that day, so a date of the 5th
                    // includes every sheet dated the 5th.
                    if (DateTime.Compare(endtTime.Value, DateTime.Now.Date) >= 0 && time != null)
                        d_endDate = (DateTime)time;
                    else

                        d_endDate = endtTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                parameters.Add(new SqlParameter("@endDate", d_endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimming and appending '%' here creates the prefix match for the LIKE clause in
                // GetSqlString. An empty value never reaches this point.
                parameters.Add(new SqlParameter("@branch_no", (conditions["branch_no"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", (conditions["supcust_no"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_clsno", (conditions["supcust_clsno"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", (conditions["item_no"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", (conditions["branch_area"].ToObject<string>().Trim() + "%")));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", (conditions["item_clsno"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@brand_no", (conditions["brand_no"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty(conditions["ddlSheetType"].ToObject<string>().Trim()))
            {
                // The trailing '%' makes the sheet-type filter a prefix match, as with the other
                // LIKE parameters.
                parameters.Add(new SqlParameter("@ddlSheetType", (conditions["ddlSheetType"].ToObject<string>().Trim() + "%")));
            }
            return parameters;
        }
        #endregion

    }

    #region 品牌汇总报表列模型
    /// <summary>
    /// One report row per brand and customer. Each property name equals a column alias in the
    /// SELECT built above, and the numeric totals are nullable decimals.
    /// </summary>
    public class RptWholesaleItemClsQueryBrandSummaryDTO : BaseReportDTO
    {

        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string sup_name { get; set; }


        /// <summary>
        /// 小计数量
        /// </summary>
        public decimal? sml_real_qty { get; set; }
        /// <summary>
        /// 小计金额
        /// </summary>
        public decimal? sml_sub_amt { get; set; }
        /// <summary>
        /// 不含税售价金额
        /// </summary>
        public decimal? sub_tax_amt { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt{ get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? return_amt { get; set; }


        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }

        /// <summary>
        /// 毛利金额
        /// </summary>
        public decimal? avg_amt { get; set; }
    }
    #endregion
}
