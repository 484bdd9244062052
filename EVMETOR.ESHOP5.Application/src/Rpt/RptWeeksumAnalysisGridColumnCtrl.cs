/*
 * Adds report columns to the weekly analysis grid according to the operator's rights. After the
 * base class has processed the list, the method works out the operator's branch and prepares
 * twenty column definitions. It appends the two main-supplier columns when that branch may see
 * suppliers, then appends amount and price columns according to the price rights from
 * OperGrantService. The caller's list is changed in place and nothing is returned. Every appended
 * definition carries the flag RptWeeksumAnalysis and an empty operId.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 分析报表字段名处理方式
    /// </summary>
    public class RptWeeksumAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 根据当前操作员ID处理列名,调用此方法后传入的cols已经过此方法过滤，注：这请使用序号

        /// 这样比较容易控制列的顺序，因为有时候在后台设置会影响功能权限功能的实现

        /// 当然，我也可以同时考虑这两种方式
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>        
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so every column below is appended after whatever the
            // base step left in cols.
            base.DealColumnsWithOperRights(operId, cols);

            // BranchService is used only for the supplier-visibility check further down, and only
            // for branches other than 0000.
            BranchService service = new BranchService();
            OperService operService = new OperService();
            t_sys_operator oper = operService.GetOperator(operId);
            // Operator 1001 is treated as head office 0000 whatever its stored record says. Any
            // other operator takes the branch_no of its record, so operId must resolve to an
            // operator record before this line reads it.
            string currentBranchNo = operId == "1001" ? "0000" : oper.branch_no;

            #region 构建列,方便后续处理
            // All definitions are built first and appended only when a rule below allows it. Their
            // field values match property names of RptWeeksumAnalysisDTO. orderIndex gives each
            // column a fixed number, 42 and 43 for the supplier columns and 10 to 38 for the
            // amount columns, whichever rule adds it.
            t_sys_grid_column_setting colMainSupNo = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "main_supcust",
                title = "主供应商",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 42,
                operId = ""
            };

            // Like the code column above, this text column is left-aligned, has no formatter, and
            // has empty sortable and checkbox values. The amount columns below instead use right
            // alignment, the amount formatter and "0".
            t_sys_grid_column_setting colMainSupName = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "sup_name",
                title = "主供应商名称",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 43,
                operId = ""
            };


            // The amount columns share one shape: right-aligned, amount formatter, sortable and
            // checkbox "0", shown (hidden "0") and printed (isPrint "1"). Width is 110 except
            // cost_price at 120 and sale_price at 90, and only field, title and orderIndex
            // otherwise change.
            t_sys_grid_column_setting colInitAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "init_amt",
                title = "期初成本金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            // init_amt2 is the opening amount at sale price. Outside the all-access right it comes
            // with the retail-price right, not with init_amt.
            t_sys_grid_column_setting colInitAmt2 = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "init_amt2",
                title = "期初售价金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            // pi_amt comes only through the two sub-company rights, never through the four price
            // rights checked later.
            t_sys_grid_column_setting colPiAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "pi_amt",
                title = "采购金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            t_sys_grid_column_setting colSoAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "so_amt",
                title = "批发销售金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };

            t_sys_grid_column_setting colMoAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "mo_amt",
                title = "调出金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };

            t_sys_grid_column_setting colMiAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "mi_amt",
                title = "调入金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };


            // The three POS amount columns (sales, returns and gifts, orderIndex 21, 23 and 25)
            // are always granted together, either by all-access or by the retail-price right.
            t_sys_grid_column_setting colPosAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "pos_amt",
                title = "pos销售金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };


            t_sys_grid_column_setting colPosRetAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "pos_ret_amt",
                title = "pos退货金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 23,
                operId = ""
            };

            t_sys_grid_column_setting colPosSendAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "pos_send_amt",
                title = "pos赠送金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 25,
                operId = ""
            };

            // settle_amt (27) and settle_amt2 (30) are both closing amounts, but they are split
            // between the cost-price and retail-price rights.
            t_sys_grid_column_setting colSettleAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "settle_amt",
                title = "结存成本金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 27,
                operId = ""
            };

            // nosettle_amt, the closing cost excluding tax, is granted with the cost-price right
            // alongside settle_amt.
            t_sys_grid_column_setting colSettleAmtNoTax = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "nosettle_amt",
                title = "不含税结存成本",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 29,
                operId = ""
            };


            t_sys_grid_column_setting colSettleAmt2 = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "settle_amt2",
                title = "结存售价金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 30,
                operId = ""
            };


            t_sys_grid_column_setting colOoAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "oo_amt",
                title = "其它金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 32,
                operId = ""
            };




            // avg_cost_amt and avg_profit_amt, titled cost of sales and gross profit, come only
            // with the cost-price right or with all-access.
            t_sys_grid_column_setting colAvgCostAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "avg_cost_amt",
                title = "销售成本",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 33,
                operId = ""
            };

            t_sys_grid_column_setting colAvgProfitAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "avg_profit_amt",
                title = "销售毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 34,
                operId = ""
            };

            t_sys_grid_column_setting colCostPrice = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "cost_price",
                title = "成本价",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 35,
                operId = ""
            };

            // sale_price belongs to the retail-price right, while cost_price belongs to the
            // cost-price right.
            t_sys_grid_column_setting colSalePrice = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "sale_price",
                title = "零售价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 36,
                operId = ""
            };

            // cost_change_amt has the highest amount orderIndex, 38.
            t_sys_grid_column_setting colCostChangeAmt = new t_sys_grid_column_setting()
            {
                flag = "RptWeeksumAnalysis",
                field = "cost_change_amt",
                title = "成本调整差额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 38,
                operId = ""
            };
            #endregion

            // Head office skips the lookup by short-circuit. Any other branch sees the supplier
            // columns only when GetIsSupVisible returns the string "1". Supplier columns do not
            // depend on the price rights below, so they can be present even when no amount column
            // is.
            if (currentBranchNo == "0000" || service.GetIsSupVisible(currentBranchNo) == "1")
            {
                cols.Add(colMainSupNo);
                cols.Add(colMainSupName);
            }

            OperGrantService grantService = new OperGrantService();
            // These price rights decide every amount column; an empty list adds none of them.
            List<Domain.Admin.Contract.PriceGrantType> priceRightList = grantService.GetPriceRights(operId);

            // The all-access right appends all eighteen amount and price columns and then returns.
            if (priceRightList.Contains(Domain.Admin.Contract.PriceGrantType.子公司查看全部))
            {
                cols.Add(colInitAmt);
                cols.Add(colInitAmt2);
                cols.Add(colPiAmt);
                cols.Add(colSoAmt);
                cols.Add(colMiAmt);
                cols.Add(colMoAmt);
                cols.Add(colPosAmt);
                cols.Add(colPosRetAmt);
                cols.Add(colPosSendAmt);
                cols.Add(colSettleAmt);
                cols.Add(colSettleAmtNoTax);
                cols.Add(colSettleAmt2);

                cols.Add(colOoAmt);
                cols.Add(colAvgCostAmt);
                cols.Add(colAvgProfitAmt);
                cols.Add(colCostPrice);
                cols.Add(colSalePrice);
                cols.Add(colCostChangeAmt);
                // Returning here skips the narrower checks, which would otherwise append columns
                // that are already present a second time.
                return;
            }
            else if (priceRightList.Contains(Domain.Admin.Contract.PriceGrantType.子公司查看自己的))
            {
                // Only init_amt and pi_amt; the sale-price opening amount init_amt2 needs the
                // retail-price right.
                cols.Add(colInitAmt);
                cols.Add(colPiAmt);
            }

            // The five narrower rights cover disjoint sets of columns (2, 6, 7, 1 and 2 of them),
            // so no column is appended twice, and holding all five gives the same eighteen columns
            // as all-access. Example: retail-price plus transfer rights give eight columns:
            // init_amt2, pos_amt, pos_ret_amt, pos_send_amt, settle_amt2, sale_price, mi_amt and
            // mo_amt.
            if (priceRightList.Contains(Domain.Admin.Contract.PriceGrantType.零售价及金额))
            {
                cols.Add(colInitAmt2);
                cols.Add(colPosAmt);
                cols.Add(colPosRetAmt);
                cols.Add(colPosSendAmt);
                cols.Add(colSettleAmt2);
                cols.Add(colSalePrice);
            }

            // Cost-side columns: closing cost with and without tax, other amounts, cost of sales,
            // gross profit, cost price and cost adjustment difference.
            if (priceRightList.Contains(Domain.Admin.Contract.PriceGrantType.成本价金额))
            {
                cols.Add(colSettleAmt);
                cols.Add(colSettleAmtNoTax);
                cols.Add(colOoAmt);

                cols.Add(colAvgCostAmt);
                cols.Add(colAvgProfitAmt);
                cols.Add(colCostPrice);
                cols.Add(colCostChangeAmt);
            }

            // The wholesale sales amount has a right of its own; apart from all-access, no other
            // rule adds it.
            if (priceRightList.Contains(Domain.Admin.Contract.PriceGrantType.批发销售金额))
            {
                cols.Add(colSoAmt);
            }

            // Transfer-in and transfer-out amounts are granted as a pair.
            if (priceRightList.Contains(Domain.Admin.Contract.PriceGrantType.调拨金额))
            {
                cols.Add(colMiAmt);
                cols.Add(colMoAmt);
            }
        }
    }
}
