using System;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发报表共用的 SQL 片段（同批发品牌、类别汇总报表）：按拆分母商品折算的批发明细、营业机构权限、单品权限
    /// </summary>
    internal static class WsmReportSql
    {
        /// <summary>
        /// 批发单明细：拆分（combine_sta '4'）子商品折成母商品，数量除以、单价乘以拆分数量
        /// </summary>
        public const string Detail = @"(select isnull((select top 1 t.comb_item_no from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no
                        where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no,
                      w.real_qty/ISNULL((select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty,
                      w.send_qty/ISNULL((select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,
                      w.valid_price*ISNULL((select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,
                      w.sub_amt,w.cost_price,w.tax,w.sheet_no from t_wm_sheet_detail w) t_wm_sheet_detail";

        /// <summary>
        /// 批发毛利汇总（同批发类别毛利汇总）：已审核批发销售（SO）与退货（RI）按机构及 cols 分组，
        /// 成本取当日进销存日汇总的成本价；{0} 接 WHERE 的其余条件
        /// </summary>
        public static string ProfitSql(string cols, string groupBy)
        {
            const string qty = "(case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end)";
            const string amt = "sum(case when t_wm_sheet_detail.sub_amt = 0 then (case when t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_detail.real_qty else -t_wm_sheet_detail.real_qty end) * t_wm_sheet_detail.valid_price else (case when t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_detail.sub_amt else -t_wm_sheet_detail.sub_amt end) end)";
            const string cost = "sum(" + qty + " * isnull(t_da_jxc_daysum.cost_price,0))";
            return "SELECT t_wm_sheet_master.branch_no, t_bd_branch_info.branch_name, " + cols + @",
                    sum(" + qty + ") as real_qty, " + amt + " as sub_amt, " + cost + " as avg_cost_amt, " + amt + " - " + cost + @" as profit_amt, profit_per='0.00%'
            FROM " + Detail + @", t_wm_sheet_master, t_bd_item_info, t_da_jxc_daysum, t_bd_branch_info
            WHERE t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no AND t_wm_sheet_detail.item_no = t_da_jxc_daysum.item_no
                AND substring(t_wm_sheet_master.branch_no,1,4) = t_da_jxc_daysum.branch_no AND convert(char(10),t_wm_sheet_master.work_date,121) = t_da_jxc_daysum.oper_date
                AND t_wm_sheet_detail.item_no = t_bd_item_info.item_no AND t_wm_sheet_master.approve_flag = '1' AND t_wm_sheet_master.trans_no in ('SO','RI')
                AND t_wm_sheet_master.branch_no = t_bd_branch_info.branch_no {0}
            GROUP BY t_wm_sheet_master.branch_no, t_bd_branch_info.branch_name, " + groupBy;
        }

        /// <summary>
        /// 营业机构权限（branchCol 为单据或流水的机构列，手机报表同用）：1001 不限；门店按授权机构（网点负责人连同其下机构），区域登录按区域机构，总部只看总部直属
        /// </summary>
        public static void AppendGrant(StringBuilder sb, string currentOperId, string currentBranchNo, bool isAreaLogin, string grantBranch, Func<bool> isBranchHeader,
            string branchCol = "t_wm_sheet_master.branch_no")
        {
            if (currentOperId == "1001")
                return;
            if (string.IsNullOrEmpty(grantBranch))
                sb.Append(" AND 1=2");
            else if (currentBranchNo != "0000")
                sb.Append(isBranchHeader()
                    ? " AND left(" + branchCol + ",4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )"
                    : " AND left(" + branchCol + ",4)=" + grantBranch);
            else if (isAreaLogin)
                sb.Append(" AND left(" + branchCol + ",4) IN(" + grantBranch + ") AND left(" + branchCol + ",4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
            else
                sb.Append(" AND left(" + branchCol + ",4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
        }

        /// <summary>
        /// 单品权限：启用时无授权则无数据，按品牌或类别授权的限制商品（item 为商品表别名）
        /// </summary>
        public static void AppendDataRight(StringBuilder sb, bool used, bool granted, DataRightType type, string rights, string brandSixBit, string item)
        {
            if (!used)
                return;
            if (!granted)
                sb.Append(" AND 1=2");
            else if (type == DataRightType.Brand && brandSixBit == "1")
                sb.AppendFormat(" AND ({1}.item_brand IN({0})) ", rights, item);
            else if (type == DataRightType.Brand)
                sb.AppendFormat(" AND (left({1}.item_brand,2) IN({0}) OR left({1}.item_brand,1) IN({0})) ", rights, item);
            else if (type == DataRightType.Class)
                sb.AppendFormat(" AND (left({1}.item_clsno,2) IN({0}) OR left({1}.item_clsno,1) IN({0})) ", rights, item);
        }
    }
}
