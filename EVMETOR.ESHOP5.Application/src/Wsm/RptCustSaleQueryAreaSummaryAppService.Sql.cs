/*
 * Builds the SQL Server query for a sales report that sums approved SO and RI sheet lines per
 * customer class, giving pre-tax amount, tax, cost, margin, sales, returns and send figures. The
 * four methods override BaseReportAppService members. GetSqlString assembles the query text,
 * including data-scoping filters for the current operator. GetParams supplies the values for the
 * @-placeholders that GetSqlString writes. GetSumSqlString gives the total-row expressions, and
 * GetDefaultSort gives the sort column. The DTO adds four nullable decimal columns matching
 * aliases from the query.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptCustSaleQueryAreaSummaryAppService : BaseReportAppService<RptCustSaleQueryAreaSummaryDTO>
    {
        /// <summary>
        /// The inner query groups by customer class, so lines whose customer has no class, or no
        /// customer row with flag 'C', form one group with area_no ''. RI lines count negative in
        /// the net figures. For example, qty 2, price 11.3 and tax 0.13 give a pre-tax amount of
        /// 22.6 / 1.13 = 20 and tax_amt 2.6. Cost uses cost_price, falling back to fn_get_avg_cost,
        /// times (real_qty + send_qty) / item_qty. Here item_qty comes from the outer apply's combo
        /// row, or is 1 when there is none, so cost 5, real 4, send 2 and item_qty 3 give 10.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // profit_per is avg_amt divided by sml_amt, rounded to two places and returned as
            // varchar; a zero sml_amt gives '0' instead of a divide-by-zero error. Both are net
            // of returns, so the margin is net gross profit over net sales. For example,
            // avg_amt 250 and sml_amt 1000 give '0.25'.
            string sqlBase = @" 
select * , 
           case sml_amt when 0 then '0'
            else convert(varchar,Round(convert(float,avg_amt)/convert(float,sml_amt),2)) end 
             as profit_per
           from ( 
             SELECT         isnull(t_bd_supcust_info.supcust_clsno,'') as area_no,  --区域编码 
                            (select isnull(supcust_clsname,'') from t_bd_supcust_cls c where isnull(t_bd_supcust_info.supcust_clsno,'') = c.supcust_clsno and c.supcust_flag = 'C' )as area_name,--区域名称   
                             --isnull(null,0) as tax_amt,
                             sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail.real_qty *
                            t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax)
                            when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail.real_qty * 
                            t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax) * -1
                            when t_wm_sheet_master.trans_no ='CO' and 
                            left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price  / (1 + 
                            t_wm_sheet_detail.tax)
                            when t_wm_sheet_master.trans_no ='CO' and 
                            left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                            t_wm_sheet_detail.tax) * -1
                            else 0 end) as sub_amt_tax ,--不含税售价金额
                            (sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                            sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                            sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail.real_qty * 
                            t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax)
                            when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail.real_qty * 
                            t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax) * -1
                            when t_wm_sheet_master.trans_no ='CO' and 
                            left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price  / (1 + 
                            t_wm_sheet_detail.tax)
                            when t_wm_sheet_master.trans_no ='CO' and 
                            left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                            t_wm_sheet_detail.tax) * -1
                            else 0 end)) as tax_amt, --税额
                            sum(case t_wm_sheet_master.trans_no when 'SO' then (isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) 
                            when 'RI' then -(isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                            sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail.sub_amt - isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                            --profit_per='0.00%',---毛利率
                            sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty else 0 end) as real_qty, --销售数量
                            (sum(case t_wm_sheet_master.trans_no when 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)-
                            sum(case t_wm_sheet_master.trans_no when 'RI' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)) as sml_qty, --小计数量
                            sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty else 0 end)*-1 as return_qty, --退货数量 
                            sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ) as sub_amt,--销售金额
                            (sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                            sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ))as sml_amt,--小计金额
                            sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )*-1 as return_amt,  --退货金额
                            sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail.send_qty,0)) as send_qty,
                            sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail.send_qty * valid_price,0)) as send_amt 
                FROM t_wm_sheet_master left join t_wm_sheet_detail on ( t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no )
                     left outer join t_bd_supcust_info on ( t_wm_sheet_master.supcust_no = t_bd_supcust_info.supcust_no and t_bd_supcust_info.supcust_flag = 'C' )
                     left outer join t_sys_operator on (t_wm_sheet_master.order_man =t_sys_operator.oper_id)
                    outer apply (  select top 1 tc.item_qty 
                                from t_bd_item_info ti 
                                join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                                where ti.combine_sta='4' and tc.item_no=t_wm_sheet_detail.item_no
                                ) as tr1 
                    left join t_bd_item_info on t_bd_item_info.item_no = t_wm_sheet_detail.item_no 
            {0}";

            // Collects every filter and then the group-by, which also closes the derived table, so
            // the whole tail is substituted into the {0} placeholder.
            StringBuilder sqlCdt = new StringBuilder();

            // These two conditions are always present, so only approved SO and RI sheets reach the
            // aggregation.
            sqlCdt.Append(" AND ( t_wm_sheet_master.trans_no = 'SO' or t_wm_sheet_master.trans_no = 'RI' ) ");
            sqlCdt.Append(" AND t_wm_sheet_master.approve_flag='1'");

            // Each optional filter is added only when its key exists and is non-blank after
            // trimming. GetParams uses the same test to add the matching parameter. If the two
            // checks drift apart, SQL Server rejects the query because a referenced parameter is
            // missing.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlCdt.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlCdt.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The parameter value ends in '%', so this LIKE and the others below are prefix
                // matches. For example, branch_no "01" matches "0101".
                sqlCdt.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlCdt.Append(" AND t_wm_sheet_detail.item_no like @item_no");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlCdt.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Compares the first four characters of the sheet's branch with the branch numbers
                // whose class starts with the given area prefix.
                sqlCdt.Append(" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
            }

            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                // Restricts to sheets whose customer, with flag 'C', has a class starting with the
                // given prefix.
                sqlCdt.Append(" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
            }

            // currentBranch is inserted into the SQL text directly rather than as a parameter. The
            // IN(...) uses below rely on it already being valid SQL value text.
            string currentBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch scoping at all. Every other operator is scoped by its
            // current branch number.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(currentBranch))
                    {
                        // Branch headers see every branch whose branch_header equals the granted
                        // value, plus the trade_type '1' branch with that number. Other branches
                        // see only the branch matching the first four characters.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sqlCdt.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + currentBranch + " or (trade_type = '1' and branch_no =" + currentBranch + ") )");
                        }
                        else
                        {
                            sqlCdt.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + currentBranch);
                        }
                    }
                    else
                    {
                        // An empty grant gives the always-false 1=2, so the report returns no rows
                        // rather than unscoped data.
                        sqlCdt.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(currentBranch))
                    {
                        // For an area login, the sheet's branch must be in the granted list, and
                        // trade_type '1' branches are excluded even when granted.
                        sqlCdt.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + currentBranch + ")");
                        sqlCdt.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sqlCdt.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(currentBranch))
                    {
                        // Here currentBranch is only checked for emptiness. The filter keeps
                        // branches whose header is '0000' and whose trade_type is not '1'.
                        sqlCdt.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sqlCdt.Append(" AND 1=2");
                    }
                }
            }
            DataRightType rightType;
            string dataRightVals;
            var isPriceEnable = UsePriceDataAuthorization();
            // The grant is looked up even when price authorization is off, but it affects the
            // query only inside the branch below.
            var exist = CheckDataGrant(currentOperId, out rightType, out dataRightVals);
            // With price data authorization on, an operator with no grant sees nothing (1=2). A
            // Brand or ItemCls grant adds an item filter, and any other right type adds none.
            if (isPriceEnable)
            {
                if (exist)
                {
                    if (rightType == DataRightType.Brand)
                    {
                        // The system value defaults to "0" when unset, so the prefix form below is
                        // the default.
                        var brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel6Bit == "1") // 1 表示品牌字段中存储的是6位的 
                        {
                            // dataRightVals goes into IN({0}) as is, so it has to be a
                            // comma-separated SQL value list.
                            sqlCdt.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataRightVals);
                        }
                        else
                        {
                            // Matches a two-character or one-character brand prefix against the
                            // same list. For example, brand "0312" passes if "03" or "0" is
                            // granted.
                            sqlCdt.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataRightVals);
                        }
                    }
                    else if (rightType == DataRightType.ItemCls)
                    {
                        // Item class uses the same two-or-one-character prefix rule as brands.
                        sqlCdt.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataRightVals);
                    }
                }
                else
                {
                    sqlCdt.Append(" AND 1=2");
                }
            }
            // Group by and the ")a" alias are appended after every filter so they follow the WHERE
            // clause and close the derived table opened in sqlBase.
            sqlCdt.Append("  group by t_bd_supcust_info.supcust_clsno   )a ");
            string sqlCondition = sqlCdt.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlCdt.ToString()) : "";
            // sqlBase contains no other braces, so formatting only fills the single {0} slot.
            string sqlText = string.Format(sqlBase, sqlCondition);
            return sqlText;
        }

        /// <summary>
        /// The total row recomputes the margin from the summed avg_amt and sml_amt rather than
        /// adding the per-area ratios. For example, areas with 100/1000 and 50/100 give 150/1100 =
        /// 0.14, not 0.60.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Each aggregate keeps the alias produced by GetSqlString, so the total row lines up
            // with the detail columns.
            return @"SUM(sml_qty) AS sml_qty,SUM(sml_amt) AS sml_amt,
                     SUM(sub_amt_tax) AS sub_amt_tax,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt, 
                     case SUM(sml_amt) when 0 then '0'
                        else 
                            convert(varchar,Round(convert(float,SUM(avg_amt))/convert(float,SUM(sml_amt)),2)) end
                     as profit_per ";
        }

        protected override string GetDefaultSort()
        {
            // area_no is '' for the group without a customer class, so that group sorts first.
            return "area_no";
        }

        /// <summary>
        /// Builds one SqlParameter per optional filter that GetSqlString wrote, using the same
        /// presence and non-blank test. The time argument only affects the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtBegin = conditions["beginDate"].ToObject<DateTime?>();
                // A non-blank beginDate that converts to no value falls back to the earliest bound
                // here, so the filter still applies without excluding anything.
                DateTime realBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBegin.HasValue)
                {
                    realBeginDate = dtBegin.Value;
                }
                parms.Add(new SqlParameter("@beginDate", realBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEnd = conditions["endDate"].ToObject<DateTime?>();
                // As with the begin date, a missing converted value leaves the end bound far in
                // the future, so nothing is cut off.
                DateTime realEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEnd.HasValue)
                {
                    // An end date of today or later (local time), when time is supplied, is
                    // replaced by time itself. Any other end date is stretched to the last second
                    // of that day. For example, a midnight value becomes 23:59:59 on the same
                    // date.
                    if (DateTime.Compare(dtEnd.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        realEndDate = time.Value;
                    }
                    else
                    {
                        realEndDate = dtEnd.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", realEndDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus '%' makes the prefix pattern that the LIKE in
                // GetSqlString expects. The same pattern applies to the four parameters below.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Returns an empty list when no optional filter is set. The fixed SO/RI and approval
            // conditions need no parameters.
            return parms;
        }
    }

    public partial class RptCustSaleQueryAreaSummaryDTO : BaseReportDTO
    {
        // # t_wm_sheet_detail 小计数量
        public decimal? sml_qty { get; set; }
        // # t_wm_sheet_detail 小计金额
        public decimal? sml_amt { get; set; }
        // # t_wm_sheet_detail 不含税售价金额
        public decimal? sub_amt_tax { get; set; }
        // # t_wm_sheet_detail 税额
        public decimal? tax_amt { get; set; }
    }
}
