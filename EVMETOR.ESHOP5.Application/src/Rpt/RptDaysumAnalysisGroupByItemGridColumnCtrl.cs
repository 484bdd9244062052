/*
 * Builds this report's grid column list from the viewing operator's branch and price rights. The
 * override changes the caller's list in place and returns nothing. It runs in three steps: it lets
 * the base class work on the list first, then looks up the operator's branch to decide on the two
 * supplier columns, and last reads the operator's price rights to decide which amount columns to
 * append. All column definitions are local objects marked with the flag
 * "RptDaysumAnalysisGroupByItem", and no state is kept between calls.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 报表=》进销存汇总表
    /// 【按批发商品汇总】和【按商品汇总】是同一张报表，查询条件的勾不同。
    ///     【按批发商品汇总】需要 "包含批发商品"是 “勾上”
    ///     【按商品汇总】需要 "包含批发商品"是 “取消勾”
    /// </summary>
    public class RptDaysumAnalysisGroupByItemGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Adds this report's supplier and amount columns to the list the base class has already
        /// filled. Which columns are added depends on the operator's branch and on their price
        /// rights. Columns are only added here, never removed.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base call runs first, so the columns added below come after whatever it leaves
            // in the list.
            base.DealColumnsWithOperRights(operId, cols);

            // Both services are created fresh on each call. branch_svc is used only for the
            // supplier-visibility check, and oper_svc only for the operator lookup just below.
            BranchService branch_svc = new BranchService();
            OperService oper_svc = new OperService();

            // This lookup runs for every id, including "1001". For that id its result is never
            // read, because the branch is fixed a line later.
            t_sys_operator oper = oper_svc.GetOperator(operId);
            // Operator "1001" is treated as head office "0000" without reading its branch. Any
            // other id needs GetOperator to return a non-null operator, or reading branch_no
            // throws.
            string branch_no = operId == "1001" ? "0000" : oper.branch_no;

            #region 原始列
            // These column objects are built on every call, but only the ones the rights checks
            // below pass ever go into the list. orderIndex, not the order of Add, sets where each
            // column sits, e.g. init_amt at 10 sorts before pi_amt at 13.
            t_sys_grid_column_setting main_supcust = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "main_supcust",title = "主供应商",width = 120,align = "left",halign = "center",formatter = "",editor = "",sortable = "",hidden = "0",checkbox = "",isPrint = "1",styler = "",orderIndex = 42,operId = ""};
            // sup_name is only ever added together with main_supcust. Their orderIndex values, 42
            // and 43, keep the supplier code and name side by side.
            t_sys_grid_column_setting sup_name = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "sup_name",title = "主供应商名称",width = 120,align = "left",halign = "center",formatter = "",editor = "",sortable = "",hidden = "0",checkbox = "",isPrint = "1",styler = "",orderIndex = 43, operId = ""};
            // Most amount figures come in a cost/sale-price pair that different rights control.
            // init_amt is granted by the cost right and init_amt2 by the sale price right, so an
            // operator may see only one half of a pair.
            t_sys_grid_column_setting init_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "init_amt",title = "期初成本金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 10,operId = ""};
            t_sys_grid_column_setting init_amt2 = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "init_amt2",title = "期初售价金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 11,operId = ""};
            // Under partial rights pi_amt is added in the cost block and so_amt in the wholesale
            // block, yet their orderIndex values, 13 and 15, still place pi_amt first.
            t_sys_grid_column_setting pi_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "pi_amt",title = "采购金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 13,operId = ""};
            t_sys_grid_column_setting so_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "so_amt",title = "批发销售金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 15,operId = ""};
            t_sys_grid_column_setting mi_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "mi_amt",title = "调入金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 17,operId = ""};
            t_sys_grid_column_setting mo_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "mo_amt",title = "调出金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 19,operId = ""};
            t_sys_grid_column_setting pos_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "pos_amt",title = "pos销售金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 21,operId = ""};
            t_sys_grid_column_setting pos_ret_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "pos_ret_amt",title = "pos退货金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 23,operId = ""};
            t_sys_grid_column_setting pos_send_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "pos_send_amt",title = "pos赠送金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 25,operId = ""};
            t_sys_grid_column_setting settle_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "settle_amt",title = "结存成本金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 27,operId = ""};
            // compute_settle_amt and nosettle_amt (28, 29) share the cost price right with
            // settle_amt (27). settle_amt2 at 30 belongs to the sale price right instead.
            t_sys_grid_column_setting compute_settle_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "compute_settle_amt",title = "成本调整金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 28,operId = ""};
            t_sys_grid_column_setting nosettle_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "nosettle_amt",title = "不含税结存成本",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 29,operId = ""};
            t_sys_grid_column_setting settle_amt2 = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "settle_amt2",title = "结存售价金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 30,operId = ""};
            t_sys_grid_column_setting oo_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "oo_amt",title = "其它金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 32,operId = ""};
            t_sys_grid_column_setting avg_cost_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "avg_cost_amt",title = "销售成本",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 33,operId = ""};
            t_sys_grid_column_setting avg_profit_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "avg_profit_amt",title = "销售毛利",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 34,operId = ""};
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "sale_price",title = "零售价",width = 90,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 36,operId = ""};
            // cost_change_amt (38) belongs to the cost price right. sale_total (39) is granted
            // only by holding two rights at once.
            t_sys_grid_column_setting cost_change_amt = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "cost_change_amt",title = "成本调整差额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 38,operId = ""};
            t_sys_grid_column_setting sale_total = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "sale_total",title = "销售合计",width = 120,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 39,operId = ""};
            // pi_amt_notax at 40 is granted by the cost right together with init_amt and pi_amt,
            // not by the cost price right. It therefore sits far from them in orderIndex.
            t_sys_grid_column_setting pi_amt_notax = new t_sys_grid_column_setting{flag = "RptDaysumAnalysisGroupByItem",field = "pi_amt_notax",title = "不含税采购金额",width = 110,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 40,operId = ""};
            #endregion

            // Head office always sees the supplier columns. Other branches see them only when
            // their branch flag returns "1".
            if (branch_no == "0000" || branch_svc.GetIsSupVisible(branch_no) == "1")
            {
                // The supplier columns are added before the rights are read, so they appear
                // whatever price rights the operator holds, even with none.
                cols.Add(main_supcust);
                cols.Add(sup_name);
            }

            // Price rights are read only after the supplier decision, so supplier visibility and
            // amount visibility never affect each other.
            OperGrantService og_svc = new OperGrantService();
            // grant_list is only queried with Contains. A right listed more than once changes
            // nothing, and the order of the list does not matter.
            List<PriceGrantType> grant_list = og_svc.GetPriceRights(operId);

            #region 所有权限
            // Full cost rights add every amount column at once. The return stops the partial
            // checks below from adding the same column objects a second time.
            if (grant_list.Contains(PriceGrantType.全成本权限))
            {
                // These 20 Add calls cover exactly the 20 amount columns defined above. The
                // partial blocks below split the same 20 with no overlap: cost 3, sale price 6,
                // cost price 7, wholesale 1, direct adjustment 2, plus sale_total. An operator
                // holding every partial right gets the same set, each column once.
                cols.Add(init_amt);
                cols.Add(init_amt2);
                cols.Add(pi_amt);
                cols.Add(so_amt);
                cols.Add(mi_amt);
                cols.Add(mo_amt);
                cols.Add(pos_amt);
                cols.Add(pos_ret_amt);
                cols.Add(pos_send_amt);
                cols.Add(settle_amt);
                cols.Add(compute_settle_amt);
                cols.Add(nosettle_amt);
                cols.Add(settle_amt2);
                cols.Add(oo_amt);
                cols.Add(avg_cost_amt);
                cols.Add(avg_profit_amt);
                cols.Add(sale_price);
                cols.Add(cost_change_amt);
                cols.Add(sale_total);
                cols.Add(pi_amt_notax);
                // After this return nothing else in the method runs, so full-rights operators
                // never reach the sale_total double check.
                return;//直接return，下面的代码不用再执行了
            }
            #endregion
            // Without full rights, each right adds only its own columns. Operators with none of
            // these rights get no amount columns at all.
            if (grant_list.Contains(PriceGrantType.成本权限))
            {
                // Example: an operator holding only the cost right ends up with init_amt, pi_amt
                // and pi_amt_notax, at orderIndex 10, 13 and 40, plus any supplier columns.
                cols.Add(init_amt);
                cols.Add(pi_amt);
                cols.Add(pi_amt_notax);
            }
            // These checks are separate ifs, not else-ifs, so rights add up. A cost plus sale
            // price holder gets the 3 cost columns and the 6 sale price columns.
            if (grant_list.Contains(PriceGrantType.售价权限))
            {
                // The sale price right covers opening and closing sale-price amounts, the three
                // POS amounts and the retail price column.
                cols.Add(init_amt2);
                cols.Add(pos_amt);
                cols.Add(pos_ret_amt);
                cols.Add(pos_send_amt);
                cols.Add(settle_amt2);
                cols.Add(sale_price);
            }
            // The cost price right covers the closing cost figures, other amounts, sales cost,
            // gross profit and cost adjustment difference, at orderIndex 27–29, 32–34 and 38.
            if (grant_list.Contains(PriceGrantType.成本价权限))
            {
                cols.Add(settle_amt);
                cols.Add(compute_settle_amt);
                cols.Add(nosettle_amt);
                cols.Add(oo_amt);
                cols.Add(avg_cost_amt);
                cols.Add(avg_profit_amt);
                cols.Add(cost_change_amt);
            }
            // The wholesale right alone grants only so_amt. Combined with the sale price right it
            // also unlocks sale_total in the last check.
            if (grant_list.Contains(PriceGrantType.批发权限))
            {
                cols.Add(so_amt);
            }
            // The direct price adjustment right is the only one that grants the transfer-in and
            // transfer-out amounts.
            if (grant_list.Contains(PriceGrantType.直接调价权限))
            {
                cols.Add(mi_amt);
                cols.Add(mo_amt);
            }
            //双勾之和权限
            if (grant_list.Contains(PriceGrantType.售价权限) && grant_list.Contains(PriceGrantType.批发权限))
            {
                // Example: an operator with only the sale price right gets init_amt2, the POS
                // columns, settle_amt2 and sale_price, but not sale_total.
                cols.Add(sale_total);
            }
        }

    }
}
