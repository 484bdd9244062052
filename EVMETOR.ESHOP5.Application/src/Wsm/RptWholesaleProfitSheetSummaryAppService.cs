/*
 * Builds the SQL for a wholesale gross-profit report with one row per approved sales (SO) or
 * return (RI) sheet, showing net quantity, net sales amount, cost and gross profit. GetSqlString
 * fills a fixed SELECT with a WHERE clause made of join conditions, optional date and branch
 * filters, branch permission rules and brand or item-class data rights, then appends the GROUP BY.
 * GetSumSqlString gives the totals row and GetDefaultSort the ordering. The DTO works out
 * profit_per itself from profit_amt and sub_amt and throws away any value assigned to it.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptWholesaleProfitSheetSummaryAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptWholesaleProfitSheetSummaryDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // When a detail line's item is a component of a combination whose combine_sta is '4',
            // the derived table restates the line in terms of that combination. item_no becomes
            // the combination code, quantities are divided by item_qty and valid_price is
            // multiplied by it, while sub_amt is kept; e.g. 20 units at 2 with item_qty 10 become
            // 2 units at 20. RI lines count as negative. For an SO line with real 10, send 2,
            // cost_price 3 and sub_amt 50, avg_cost_amt is 36 and profit_amt is 14.
            string sql = @" 
               SELECT branch_no = substring(t_wm_sheet_master.branch_no,1,4),t_wm_sheet_master.sheet_no,
                      t_bd_branch_info.branch_name,
                      sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end)) 
                      as real_qty, --profit_per='0.00%',---毛利率  
                      sum(case when t_wm_sheet_detail.sub_amt = 0 then (case when t_wm_sheet_master.trans_no = 'SO' then 
                      t_wm_sheet_detail.real_qty else -t_wm_sheet_detail.real_qty end) * t_wm_sheet_detail.valid_price else (case when 
                      t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_detail.sub_amt else -t_wm_sheet_detail.sub_amt end) end ) as sub_amt,
                      (sum(case when t_wm_sheet_detail.sub_amt = 0 then (case when t_wm_sheet_master.trans_no = 'SO' then 
                      t_wm_sheet_detail.real_qty else -t_wm_sheet_detail.real_qty end) * t_wm_sheet_detail.valid_price else (case when 
                      t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_detail.sub_amt else -t_wm_sheet_detail.sub_amt end) end )-
                      sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))
                      end) * isnull(t_da_jxc_daysum.cost_price,0))) as  profit_amt,--毛利
                      sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) 
                      end) * isnull(t_da_jxc_daysum.cost_price,0)) as avg_cost_amt
                      FROM --t_wm_sheet_detail,   
                           (

							  select item_no =ISNULL(
														  (
														   SELECT top 1 a.comb_item_no
														   FROM t_bd_item_combsplit a, t_bd_item_info b 
														   WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
														  ),t_wm_sheet_detail.item_no),
							      real_qty/ISNULL((SELECT top 1 a.item_qty
														   FROM t_bd_item_combsplit a, t_bd_item_info b 
														   WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
														  ),1) as real_qty,
                               send_qty/ISNULL((SELECT top 1 a.item_qty
														   FROM t_bd_item_combsplit a, t_bd_item_info b 
														   WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
														  ),1) as send_qty,
                                sub_amt,valid_price*ISNULL((SELECT top 1 a.item_qty
														   FROM t_bd_item_combsplit a, t_bd_item_info b 
														   WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
														  ),1) as valid_price,sheet_no
							  from t_wm_sheet_detail
							 
                           ) as 
                           t_wm_sheet_detail,
 
                           t_wm_sheet_master,t_da_jxc_daysum,
                                    t_bd_item_info,
                                                   --t_bd_supcust_info,
                                   dbo.t_bd_branch_info
            {0}";

            StringBuilder pubWhere = new StringBuilder();
            // These are the join conditions for the comma-separated FROM list. Because the joins
            // are inner, a detail line with no daily summary row for its item, four-character
            // branch prefix and work day drops out of the report.
            pubWhere.Append(" AND t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no ");
            pubWhere.Append(" AND t_wm_sheet_detail.item_no = t_da_jxc_daysum.item_no");
            pubWhere.Append(" AND substring(t_wm_sheet_master.branch_no,1,4) = t_da_jxc_daysum.branch_no");
            // Style 121 cut to char(10) keeps only the yyyy-mm-dd part of work_date, so the match
            // with oper_date is made on the day alone.
            pubWhere.Append(" AND convert(char(10),t_wm_sheet_master.work_date,121) = t_da_jxc_daysum.oper_date");
            pubWhere.Append(" AND t_wm_sheet_detail.item_no  = t_bd_item_info.item_no");
            pubWhere.Append(" AND t_wm_sheet_master.branch_no = t_bd_branch_info.branch_no");
            // The SELECT treats every non-SO sheet as a return, so the trans_no filter below
            // matters as much as this approval filter.
            pubWhere.Append(" AND t_wm_sheet_master.approve_flag = '1'");
            pubWhere.Append(" AND t_wm_sheet_master.trans_no in ('SO','RI')");

            #region 查询条件
            // begin_date 
            if (conditions.ContainsKey("beginDate") && (!String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                // Both date bounds are inclusive.
                pubWhere.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            // end_date
            if (conditions.ContainsKey("endDate") && (!String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                pubWhere.Append(" AND t_wm_sheet_master.work_date <= @endDate ");

            }
            // 门店编码
            if (conditions.ContainsKey("branch_no") && (!String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                // The match uses LIKE, so the bound value may contain wildcards and match several
                // branches.
                pubWhere.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            #endregion

            //添加门店权限 
            var GrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 has no branch restriction. For every other operator, an empty
            // GrantBranch adds 1=2, a condition that is always false and returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(GrantBranch))
                    {
                        // A branch header sees branches whose branch_header equals GrantBranch,
                        // plus the trade_type '1' branch whose own code equals it. Any other
                        // branch sees only sheets whose first four characters equal GrantBranch.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            pubWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + GrantBranch + " or (trade_type = '1' and branch_no =" + GrantBranch + ") )");
                        }
                        else
                        {
                            pubWhere.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + GrantBranch);
                        }
                    }
                    else
                    {
                        pubWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Head-office area login: the first four characters must be in the GrantBranch
                    // list, and trade_type '1' branches are excluded.
                    if (!string.IsNullOrEmpty(GrantBranch))
                    {
                        pubWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + GrantBranch + ")");
                        pubWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        pubWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Plain head-office login: GrantBranch only has to be non-empty. Branches with
                    // a header other than '0000', and trade_type '1' branches, are excluded.
                    if (!string.IsNullOrEmpty(GrantBranch))
                    {
                        pubWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        pubWhere.Append(" AND 1=2");
                    }
                }
            }
            #region 增加按商品 分类 品牌权限限制

            // Data rights count only when this setting is on. Then a false result from
            // CheckDataGrant hides every row, and a true one adds a brand or item-class filter
            // built from classrights. Levels other than Brand and Item add no filter.
            var isHavaRights = UsePriceDataAuthorization();//控制 系统设置中 价格类是否按 区域授权  检查授权级别
            Domain.Admin.Contract.DataRightType level;
            string classrights;
            bool isAdmin = CheckDataGrant(currentOperId, out level, out classrights);

            if (isHavaRights)
            {
                if (isAdmin)
                {
                    if (level == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Brand)  //品牌
                    {
                        // When the setting is missing, the default '0' leads to prefix matching;
                        // only '1' compares the whole brand code. classrights is inserted into
                        // IN(...) as SQL text.
                        var isOne = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");//是否是一笔6位分类  “1” 是 ，“2” 否
                        if (isOne == "1")
                        {
                            pubWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", classrights);
                        }
                        else
                        {
                            pubWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", classrights);
                        }
                    }
                    else if (level == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Item)
                    {
                        // A class passes when its first two or its first character appear in
                        // classrights; e.g. class 0203 passes for a right of '02' or '0'.
                        pubWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", classrights);
                    }
                }
                else
                {
                    pubWhere.Append(" AND 1=2");
                }
            }
            #endregion



            // Grouping uses the full branch_no even though the output shows its first four
            // characters, so each sheet stays one row. This must be appended after every
            // condition.
            pubWhere.Append("   GROUP BY t_wm_sheet_master.branch_no,t_wm_sheet_master.sheet_no,t_bd_branch_info.branch_name");

            // pubWhere always holds the join conditions at this point. WHERE 1=1 lets every
            // appended piece start with AND.
            string strWhere = pubWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", pubWhere.ToString()) : "";

            string rptSQL = string.Format(sql, strWhere);
            return rptSQL;
        }

        /// <summary>
        /// profit_per is worked out again from the summed amounts rather than averaged, e.g. profit
        /// 30 on sales 200 gives 0.15. It is 0 when summed sales are 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(profit_amt) AS profit_amt ,(case when sum(sub_amt)<>0 then SUM(profit_amt)/SUM(sub_amt) else 0 end) as profit_per  ";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }


    }
    public partial class RptWholesaleProfitSheetSummaryDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {

        /// <summary>
        /// Computed each time it is read, and the empty setter discards any assigned value.
        /// Example: profit_amt 14 and sub_amt 50 give 0.28.
        /// </summary>
        public decimal? profit_per
        {
            get
            {
                // A sub_amt of 0 gives 0. A null sub_amt does not match here, because a lifted
                // comparison with null is false, so it falls through to the null check below.
                if (this.sub_amt == 0 && (sub_amt == 0)) return 0.00M;//防止除以0
                if (this.profit_amt == null || this.sub_amt == null) //两个字段有null 返回null
                {
                    return null;
                }
                return this.profit_amt / this.sub_amt;
            }
            set { }
        }



    }
}
