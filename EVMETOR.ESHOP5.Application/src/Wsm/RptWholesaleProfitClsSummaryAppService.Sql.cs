/*
 * Builds the T-SQL for a wholesale profit report summed per warehouse and item class, and fills in
 * the margin column when the report is exported. GetSqlString joins approved SO and RI sheets to
 * item, class, branch and daily cost rows. It then appends, in order, the fixed joins, optional
 * request filters, branch scope, data-right scope and the GROUP BY. The base report class runs the
 * text and binds its @ parameters. profit_per comes back as the literal '0.00%', and
 * HandleExportDatas and HandleExportSumDatas compute it from profit_amt and sub_amt.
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
    public partial class RptWholesaleProfitClsSummaryAppService : BaseReportAppService<RptWholesaleProfitClsSummaryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // SO rows add and RI rows subtract, so returns lower quantity, sales and cost. Sales
            // use the stored sub_amt, or real_qty times valid_price when sub_amt is 0: an SO row
            // with real_qty 2, valid_price 30 and sub_amt 0 gives 60, and an RI row with sub_amt
            // 50 gives -50. Cost is (real_qty + send_qty) times the day's cost_price, and
            // profit_amt repeats both sums and subtracts them. The text goes through
            // string.Format, so any literal brace added here must be doubled.
            string sql = @" 
            SELECT t_wm_sheet_master.branch_no,--仓库编码
			                t_bd_item_info.item_clsno,--类别编码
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
            StringBuilder sb = new StringBuilder();

            sb.Append(" AND t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no ");
            // item_no is the remapped value from the derived table. When t_bd_item_combsplit links
            // the detail item to a combined item with combine_sta '4', the row counts under that
            // combined item: real_qty and send_qty are divided by item_qty and valid_price is
            // multiplied by it. For example, real_qty 6 with item_qty 3 becomes 2 at triple the
            // price. sub_amt stays as stored, and with no link the factor is 1.
            sb.Append(" AND t_wm_sheet_detail.item_no = t_da_jxc_daysum.item_no");
            // Cost rows match on the first four characters of branch_no and on work_date as
            // yyyy-mm-dd (style 121 cut to 10 characters). A detail row with no matching
            // t_da_jxc_daysum row is dropped, and isnull only covers a null cost_price.
            sb.Append(" AND substring(t_wm_sheet_master.branch_no,1,4) = t_da_jxc_daysum.branch_no");
            sb.Append(" AND convert(char(10),t_wm_sheet_master.work_date,121) = t_da_jxc_daysum.oper_date");
            sb.Append(" AND t_wm_sheet_detail.item_no  = t_bd_item_info.item_no");
            sb.Append(" AND t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno");
            sb.Append(" AND t_wm_sheet_master.approve_flag = '1'");
            sb.Append(" AND t_wm_sheet_master.trans_no in ('SO','RI')");
            sb.Append(" AND t_wm_sheet_master.branch_no = t_bd_branch_info.branch_no");
            // Each optional filter is added only when its key exists and its trimmed value is
            // non-empty. The clauses name @beginDate, @endDate, @branch_no and @item_clsno but do
            // not set them, and both date bounds are inclusive.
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
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_clsno like @item_clsno ");
            }
            // branchData is pasted into the SQL as text, so it must already be SQL: one value in
            // the two cases under a branch other than "0000", and a comma list in the area case.
            string branchData = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" gets no branch filter. For other operators an empty branchData
            // appends 1=2, which yields no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchData))
                    {
                        // A header branch sees branches whose branch_header is branchData, plus a
                        // trade_type '1' branch numbered branchData. Any other branch sees only
                        // rows whose first four branch_no characters equal branchData.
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

            // CheckDataGrant always runs, but its result counts only when
            // UsePriceDataAuthorization is on. In that case a failed check adds 1=2, and a type
            // other than 商品品牌 or 商品类型 adds nothing.
            DataRightType dataRightType;
            string dataRightList;
            //生成数据权限条件
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            bool checkedGrant = CheckDataGrant(currentOperId, out dataRightType, out dataRightList);
            if (usePriceDataAuthorization)
            {
                if (checkedGrant)
                {
                    if (dataRightType == DataRightType.商品品牌)
                    {
                        // dataRightList goes verbatim into IN(...). With brand_one_level_6bit set
                        // to "1", the whole item_brand must be listed; otherwise a brand passes
                        // when its first one or two characters are listed, the same prefix rule
                        // used for item_clsno below.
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

            // The GROUP BY goes into the same builder, so it follows every condition. sb is never
            // empty here, so WHERE 1=1 always precedes it and keeps each leading AND valid.
            sb.Append(@"  GROUP BY t_wm_sheet_master.branch_no, 
			                t_bd_item_info.item_clsno,
			                t_bd_item_cls.item_clsname,
			                t_bd_branch_info.branch_name    ");
            var whereOfCondition = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            var sqlWrapper = string.Format(sql, whereOfCondition);
            return sqlWrapper;
        }

        /// <summary>
        /// After the base handling, each row's profit_per becomes profit_amt / sub_amt in "0.00%"
        /// format, which scales by 100: 25 over 100 gives "25.00%". A sub_amt of 0 or a null
        /// quotient gives "0.00%".
        /// </summary>
        protected override void HandleExportDatas(List<RptWholesaleProfitClsSummaryDTO> lst)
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
        /// Applies the same rule to the total row, using its summed profit_amt and sub_amt rather
        /// than averaging row percentages. No base handling is called here.
        /// </summary>
        protected override void HandleExportSumDatas(RptWholesaleProfitClsSummaryDTO sum)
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
