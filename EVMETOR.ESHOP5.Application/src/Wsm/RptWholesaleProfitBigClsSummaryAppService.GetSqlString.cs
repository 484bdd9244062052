/*
 * Builds the T-SQL text for a wholesale profit report that totals approved SO and RI sheet lines
 * per warehouse and two-character item class. A derived table first folds each detail line into
 * its combination item when one exists. The lines are then joined to sheet headers, item and class
 * rows, branch names and the daily summary that supplies cost price. Optional date, branch and
 * class conditions add clauses with named parameters, while the operator's branch grant and price
 * data rights narrow the rows or force an empty result. Only the SQL string is returned, so values
 * for @beginDate, @endDate, @branch_no and @item_clsno must be bound under those names.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptWholesaleProfitBigClsSummaryAppService : BaseReportAppService<RptWholesaleProfitClsSummaryDTO>
    {

        /// <summary>
        /// Produces one row per full warehouse number and class code, with SO lines counted
        /// positively and RI lines negatively. For example, an SO line with real_qty 5, send_qty 1,
        /// sub_amt 0, valid_price 10 and cost_price 6 gives real_qty 6, sub_amt 50 (send_qty is
        /// left out of the amount), avg_cost_amt 36 and profit_amt 14. The same line as RI gives
        /// -6, -50, -36 and -14.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The derived table aliased t_wm_sheet_detail swaps a line's item_no for a
            // comb_item_no whose item has combine_sta '4'. It divides real_qty and send_qty by
            // that row's item_qty and multiplies valid_price by it, so a qty of 6 with item_qty 3
            // at price 10 becomes qty 2 at 30; with no match the factor is 1. The {0} placeholder
            // takes the WHERE and GROUP BY text, so the template must hold no other braces.
            string sql = @" 
            SELECT t_wm_sheet_master.branch_no,--仓库编码
			                left(t_bd_item_info.item_clsno,2) as item_clsno,--类别编码
			                t_bd_item_cls.item_clsname,--类别名称
                            '' as item_no,--款号
                           	''as item_subno, --自编码  
                            '' as item_name, --品名
                            '' as supcust_name, --主供应商 
                           	'' as item_brand,--品牌编码
                           	'' as item_brandname,--品牌名称
                            sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end)) 
                                           as real_qty,-- 销售数量   
                            sum(case when t_wm_sheet_detail.sub_amt = 0 then (case when t_wm_sheet_master.trans_no = 'SO' then 
                            t_wm_sheet_detail.real_qty else -t_wm_sheet_detail.real_qty end) * t_wm_sheet_detail.valid_price else (case when 
                            t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_detail.sub_amt else -t_wm_sheet_detail.sub_amt end) end ) as sub_amt,---销售金额
                           	sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 
                            -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end) * isnull(t_da_jxc_daysum.cost_price,0)) as avg_cost_amt,---成本金额
                           (sum(case when t_wm_sheet_detail.sub_amt = 0 then (case when t_wm_sheet_master.trans_no = 'SO' then 
                                           t_wm_sheet_detail.real_qty else -t_wm_sheet_detail.real_qty end) * t_wm_sheet_detail.valid_price else (case when 
                                           t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_detail.sub_amt else -t_wm_sheet_detail.sub_amt end) end )- sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 
                                           -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end) *  isnull(t_da_jxc_daysum.cost_price,0))) as  profit_amt,--毛利
                           profit_per='0.00%',---毛利率
                           
                           t_bd_branch_info.branch_name ---仓库名称
                           FROM  --t_wm_sheet_detail,  
                           (

							  select item_no =ISNULL(
														  (
														   SELECT top 1 a.comb_item_no
														   FROM t_bd_item_combsplit a, t_bd_item_info b 
														   WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
														  ),t_wm_sheet_detail.item_no),
							   real_qty /ISNULL((SELECT top 1 a.item_qty FROM t_bd_item_combsplit a, t_bd_item_info b 
														WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
													),1) as real_qty,
                               send_qty/ISNULL((SELECT top 1 a.item_qty FROM t_bd_item_combsplit a, t_bd_item_info b 
														WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
													),1) as send_qty,
                               sub_amt,valid_price*ISNULL((SELECT top 1 a.item_qty FROM t_bd_item_combsplit a, t_bd_item_info b 
														WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
													),1) as valid_price,
                               sheet_no
							  from t_wm_sheet_detail
							 
                           ) as  t_wm_sheet_detail,
                          
                                t_wm_sheet_master,t_bd_item_info,t_da_jxc_daysum,t_bd_item_cls,
                           		t_bd_branch_info
            {0}";
            // The join conditions sit in WHERE over a comma-separated FROM list, so each acts as
            // an inner join: a line with no matching header, item, class, branch or daily summary
            // row drops out of every total.
            var whereStr = new StringBuilder();
            whereStr.Append(" AND t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no ");
            whereStr.Append(" AND t_wm_sheet_detail.item_no = t_da_jxc_daysum.item_no");
            whereStr.Append(" AND substring(t_wm_sheet_master.branch_no,1,4) = t_da_jxc_daysum.branch_no");
            // Style 121 renders yyyy-mm-dd hh:mi:ss.mmm and char(10) keeps only the date part,
            // which is compared with oper_date; the summary row is also matched on the first four
            // characters of the warehouse number.
            whereStr.Append(" AND convert(char(10),t_wm_sheet_master.work_date,121) = t_da_jxc_daysum.oper_date");
            whereStr.Append(" AND t_wm_sheet_detail.item_no  = t_bd_item_info.item_no");
            // The class name comes from the class row whose number equals the first two characters
            // of the item's class, the same expression used as the grouping key.
            whereStr.Append(" AND t_bd_item_cls.item_clsno = left(t_bd_item_info.item_clsno,2)");
            whereStr.Append(" AND t_wm_sheet_master.approve_flag = '1'");
            // Only these two types reach the sums, which is why each CASE treats every non-'SO'
            // line as a return and negates it.
            whereStr.Append(" AND t_wm_sheet_master.trans_no in ('SO','RI')");
            whereStr.Append(" AND t_wm_sheet_master.branch_no = t_bd_branch_info.branch_no");
            // Each optional condition is applied only when its key exists and its value is
            // non-blank after trimming; otherwise that filter is left out.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE lets the bound value carry wildcards, and it is tested against the full
                // warehouse number rather than its first four characters.
                whereStr.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The class filter tests the item's full class number, while the grouping uses
                // only its first two characters.
                whereStr.Append(" AND t_bd_item_info.item_clsno like @item_clsno ");
            }

            // The granted branch text is placed into the SQL below unchanged, with no quotes added
            // here, so its own form decides how each comparison reads.
            string branch_no = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips this whole block and gets no branch restriction.
            if (currentOperId != "1001")
            {
                //判断当前操作员是否仓库登录
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branch_no))
                    {
                        // For a header branch, rows cover every branch whose branch_header equals
                        // the grant, plus the granted branch itself when its trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereStr.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branch_no + " or (trade_type = '1' and branch_no =" + branch_no + ") )");
                        }
                        else
                        {
                            whereStr.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + branch_no);
                        }
                    }
                    else
                    {
                        // AND 1=2 keeps the statement valid but makes it return no rows when
                        // nothing was granted.
                        whereStr.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // An area login at 0000 is limited to the granted list, minus any branch with
                    // trade_type '1'.
                    if (!string.IsNullOrEmpty(branch_no))
                    {
                        whereStr.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + branch_no + ")");
                        whereStr.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereStr.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branch_no))
                    {
                        // Here the grant only has to be non-empty; its content is not used, and
                        // rows are dropped for any branch whose branch_header is not '0000' or
                        // whose trade_type is '1'.
                        whereStr.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereStr.Append(" AND 1=2");
                    }
                }
            }
            //---------大分类权限范围
            DataRightType dataRightType;
            string dataRight;
            var b = UsePriceDataAuthorization();//是否启用价格数据权限控制
            // CheckDataGrant runs even when price data authorization is off, but its outputs are
            // read only when b is true.
            var hasRight = CheckDataGrant(currentOperId, out dataRightType, out dataRight);
            // With authorization off, no brand or class filter is added. With it on, a Brand or
            // Category grant adds an IN filter, a grant of any other type adds none, and no grant
            // at all empties the result.
            if (b)
            {
                if (hasRight)
                {

                    // dataRight goes inside IN(...) as SQL text, so it must already be a
                    // comma-separated list of literals.
                    if (dataRightType == DataRightType.Brand)
                    {
                        //判断品牌是否是一级品牌还是二级品牌 1：一级，0：二级
                        var brand_ievel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // Only the exact text "1" selects whole-code matching. Under any other
                        // value, a right '12' matches brand '12345' through its first two
                        // characters, and a right '1' matches it through its first character.
                        if (brand_ievel == "1")
                        {
                            whereStr.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataRight);
                        }
                        else
                        {
                            whereStr.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataRight);
                        }

                    }
                    else if (dataRightType == DataRightType.Category)
                    {
                        //暂时按老系统的规则默认2级
                        whereStr.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataRight);
                    }
                    //--------大分类权限范围
                }
                else
                {
                    whereStr.Append(" AND 1=2");
                }
            }
            // GROUP BY is appended after the filters so it ends up at the tail of the WHERE text;
            // its keys must cover every non-aggregated SELECT column.
            whereStr.Append(@"  GROUP BY t_wm_sheet_master.branch_no, 
			                left(t_bd_item_info.item_clsno,2),
			                t_bd_item_cls.item_clsname,
			                t_bd_branch_info.branch_name    ");
            // whereStr is never empty here, so the WHERE 1=1 prefix is always used, which lets
            // every appended clause start with AND.
            var where = whereStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereStr.ToString()) : "";
            // string.Format fills only the template's {0}; the WHERE text is passed as an
            // argument, so braces inside it are not parsed.
            var result = string.Format(sql, where);
            return result;
        }

    }
}
