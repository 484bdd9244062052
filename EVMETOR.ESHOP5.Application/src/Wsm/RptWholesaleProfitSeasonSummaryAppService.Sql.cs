/*
 * Builds the T-SQL for a wholesale profit report summed per warehouse and item season, and fills
 * in the margin column on export. GetSqlString joins approved SO and RI sheets to item, class,
 * branch and daily cost rows. It then appends the fixed joins, optional request filters, branch
 * scope, data-right scope and a GROUP BY on season_no. The base report class executes the text and
 * binds its @ parameters. profit_per arrives as the literal '0.00%', and the two export handlers
 * replace it with profit_amt over sub_amt.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptWholesaleProfitSeasonSummaryAppService : BaseReportAppService<RptWholesaleProfitSeasonSummaryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // season_name comes from a correlated subquery on season_id, so it is null for an
            // unknown season_no, and SQL Server raises an error if one season_id has several rows.
            // Quantities, sales and cost are signed: SO adds and RI subtracts. Sales take sub_amt,
            // or real_qty times valid_price when sub_amt is 0 (real_qty 3 at 20 gives 60, or -60
            // for RI). Cost is (real_qty + send_qty) times cost_price, and profit_amt is sales
            // minus cost. Literal braces here must be doubled because of string.Format.
            string sql = @" 
            SELECT t_wm_sheet_master.branch_no,--仓库编码
                            t_bd_item_info.season_no,
                            season_name = (select season_name from t_bd_season_code where t_bd_season_code.season_id = t_bd_item_info.season_no), --季节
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
            StringBuilder sb = new StringBuilder();

            sb.Append(" AND t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no ");
            // The join uses the derived table's item_no, which is swapped for a combined item when
            // t_bd_item_combsplit links it to one with combine_sta '4'. Quantities are then
            // divided by item_qty and valid_price is multiplied by it (with item_qty 4, real_qty 8
            // becomes 2). sub_amt is untouched, and unlinked rows keep a factor of 1.
            sb.Append(" AND t_wm_sheet_detail.item_no = t_da_jxc_daysum.item_no");
            // Daily cost is matched by the first four characters of the sheet's branch and by
            // work_date rendered as yyyy-mm-dd. An unmatched detail row disappears from the
            // report, while a matched null cost_price counts as 0.
            sb.Append(" AND substring(t_wm_sheet_master.branch_no,1,4) = t_da_jxc_daysum.branch_no");
            sb.Append(" AND convert(char(10),t_wm_sheet_master.work_date,121) = t_da_jxc_daysum.oper_date");
            sb.Append(" AND t_wm_sheet_detail.item_no  = t_bd_item_info.item_no");
            // The t_bd_item_cls join is kept even though no class column is selected, so items
            // whose class row is missing are left out.
            sb.Append(" AND t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno");
            sb.Append(" AND t_wm_sheet_master.approve_flag = '1'");
            sb.Append(" AND t_wm_sheet_master.trans_no in ('SO','RI')");
            sb.Append(" AND t_wm_sheet_master.branch_no = t_bd_branch_info.branch_no");
            // Optional filters apply only for a present key with a non-blank trimmed value. Their
            // parameters are bound outside this method, and the date range includes both ends.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            // A season_no of "-1" means no season filter, just like an empty one; any other value
            // is matched with like, so it may carry wildcards.
            if (conditions.ContainsKey("season_no") && !string.IsNullOrEmpty(conditions["season_no"].ToObject<string>().Trim()) && conditions["season_no"].ToObject<string>().ToString() != "-1")
            {
                sb.Append(" AND t_bd_item_info.season_no like @season_no ");
            }
            // branchData is spliced into the SQL text rather than bound, so it must already be a
            // SQL value or, for the area login, a comma list.
            string branchData = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Only operator "1001" skips branch scoping. Any other operator with an empty
            // branchData gets 1=2 and an empty report.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchData))
                    {
                        // A header branch covers branches whose branch_header equals branchData,
                        // plus the trade_type '1' branch with that number. Other branches must
                        // match the first four branch_no characters exactly.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchData +
                            " or (trade_type = '1' and branch_no =" + branchData + ") )");
                        }
                        else
                        {
                            sb.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + branchData);
                        }
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchData))
                    {

                        sb.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + branchData + ")");
                        sb.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchData))
                    {
                        sb.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }

            DataRightType dataRightType;
            string dataRightList;
            //生成数据权限条件
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            // The grant check result matters only when UsePriceDataAuthorization is on. A failed
            // check empties the report, and a type other than 商品品牌 or 商品类型 leaves rows unfiltered.
            bool checkedGrant = CheckDataGrant(currentOperId, out dataRightType, out dataRightList);
            if (usePriceDataAuthorization)
            {
                if (checkedGrant)
                {
                    if (dataRightType == DataRightType.商品品牌)
                    {
                        // dataRightList must be a ready SQL list. Setting "1" requires the full
                        // item_brand in it; otherwise a one- or two-character prefix of item_brand
                        // or item_clsno is enough.
                        string optVarVal6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (optVarVal6bit == "1")//6位
                            sb.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataRightList);
                        else
                            sb.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataRightList);
                    }
                    else if (dataRightType == DataRightType.商品类型)
                    {
                        sb.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataRightList);
                    }
                }
                else
                    sb.Append(" AND 1=2");
            }

            // season_name needs no GROUP BY entry because its subquery depends only on the grouped
            // season_no. The clause is appended after all conditions, and the always-present WHERE
            // 1=1 keeps the leading AND valid.
            sb.Append(@"  GROUP BY t_wm_sheet_master.branch_no, 
			                t_bd_item_info.season_no,
			                t_bd_branch_info.branch_name    ");
            var whereOfCondition = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            var sqlWrapper = string.Format(sql, whereOfCondition);
            return sqlWrapper;
        }

        /// <summary>
        /// Calls the base handling, then sets each row's profit_per to profit_amt / sub_amt
        /// formatted "0.00%": -10 over 80 gives "-12.50%". A zero sub_amt or a null result gives
        /// "0.00%".
        /// </summary>
        protected override void HandleExportDatas(List<RptWholesaleProfitSeasonSummaryDTO> lst)
        {
            base.HandleExportDatas(lst);
            foreach (var item in lst)
            {
                decimal? profitper = (item.sub_amt == 0 ? 0 : item.profit_amt / item.sub_amt);
                decimal b = 0;
                if (profitper != null)
                    b = (decimal)profitper;
                else
                    b = 0;
                item.profit_per = b.ToString("0.00%");
            }
        }
        /// <summary>
        /// The totals row gets its margin from its own summed amounts, not from the row
        /// percentages, and skips base handling.
        /// </summary>
        protected override void HandleExportSumDatas(RptWholesaleProfitSeasonSummaryDTO sum)
        {
            decimal? profitper = (sum.sub_amt == 0 ? 0 : sum.profit_amt / sum.sub_amt);
            decimal b = 0;
            if (profitper != null)
                b = (decimal)profitper;
            else
                b = 0;
            sum.profit_per = b.ToString("0.00%");
        }

    }
}
