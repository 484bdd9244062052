/*
 * Adds the optional columns of the daily summary analysis grid to a caller's column list according
 * to which operator is asking. After the base handling, it resolves the operator's branch, builds
 * a setting for each restricted column, and appends the two supplier columns when that branch may
 * see suppliers. It then fetches the operator's price rights. COST adds every restricted amount
 * column and stops; otherwise NOCOST, NOPRICE, PROFIT, NOSO and NOMOV each add their own group,
 * and holding both NOPRICE and NOSO also adds the sales total. A column whose right is not held is
 * simply never added.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDaysumAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 处理grid列设置(在表格上需要根据操作员的权限来对某些列的显示进行控制)
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs first, so the columns added below are appended after whatever it
            // leaves in the list.
            base.DealColumnsWithOperRights(operId, cols);

            BranchService bs = new BranchService();
            var oService = new Domain.Admin.Implement.OperService();
            // The operator is looked up for every id, but its branch_no is read only when the id
            // is not 1001. That id is mapped straight to branch 0000.
            var oper = oService.GetOperator(operId);
            // Branch 0000 is handled specially in the supplier check below: it gets the supplier
            // columns without a BranchService query.
            var operBranchNo = operId == "1001" ? 
                "0000" : oper.branch_no;

            var service = new Domain.Admin.Implement.OperGrantService();

            // The supplier code and name columns (orderIndex 42 and 43) depend on branch supplier
            // visibility, not on price rights.
            t_sys_grid_column_setting col277 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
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
            t_sys_grid_column_setting col281 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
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
            // Opening cost amount, added under COST or NOCOST.
            t_sys_grid_column_setting col16 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "init_amt",
                title = "期初成本金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            // Opening retail-price amount, added under COST or NOPRICE.
            t_sys_grid_column_setting col17 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "init_amt2",
                title = "期初售价金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            // Purchase amount, added under COST or NOCOST together with the tax-exclusive purchase
            // amount further down.
            t_sys_grid_column_setting col19 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "pi_amt",
                title = "采购金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            // Wholesale sales amount, added under COST or NOSO; NOSO adds only this column, apart
            // from its share in the sales total.
            t_sys_grid_column_setting col21 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "so_amt",
                title = "批发销售金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            // Transfer-in amount; it and the transfer-out amount that follows are added under COST
            // or NOMOV.
            t_sys_grid_column_setting col23 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "mi_amt",
                title = "调入金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };
            t_sys_grid_column_setting col25 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "mo_amt",
                title = "调出金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };
            // This column and the next two POS columns (returns and gifts) are added under COST or
            // NOPRICE.
            t_sys_grid_column_setting col27 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "pos_amt",
                title = "pos销售金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };
            t_sys_grid_column_setting col29 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "pos_ret_amt",
                title = "pos退货金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 23,
                operId = ""
            };
            t_sys_grid_column_setting col31 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "pos_send_amt",
                title = "pos赠送金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 25,
                operId = ""
            };
            // Ending cost amount, added under COST or PROFIT, as are the cost adjustment and
            // tax-exclusive ending cost columns that follow.
            t_sys_grid_column_setting col33 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "settle_amt",
                title = "结存成本金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 27,
                operId = ""
            };
            t_sys_grid_column_setting col233 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "compute_settle_amt",
                title = "成本调整金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 28,
                operId = ""
            };
            t_sys_grid_column_setting col234 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "nosettle_amt",
                title = "不含税结存成本",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 29,
                operId = ""
            };
            // Ending retail-price amount, added under COST or NOPRICE, unlike the ending cost
            // amount, which belongs to PROFIT.
            t_sys_grid_column_setting col35 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "settle_amt2",
                title = "结存售价金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 30,
                operId = ""
            };
            // Other amount, added under COST or PROFIT.
            t_sys_grid_column_setting col37 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "oo_amt",
                title = "其它金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 32,
                operId = ""
            };
            // This column, the gross profit, the cost price and the cost change difference columns
            // are all added under COST or PROFIT.
            t_sys_grid_column_setting col39 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "avg_cost_amt",
                title = "销售成本",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 33,
                operId = ""
            };
            t_sys_grid_column_setting col41 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "avg_profit_amt",
                title = "销售毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 34,
                operId = ""
            };
            t_sys_grid_column_setting col43 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "cost_price",
                title = "成本价",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 35,
                operId = ""
            };
            // Retail price, added under COST or NOPRICE.
            t_sys_grid_column_setting col45 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "sale_price",
                title = "零售价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 36,
                operId = ""
            };
            t_sys_grid_column_setting col49 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "cost_change_amt",
                title = "成本调整差额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 38,
                operId = ""
            };
            // Sales total, added under COST, or only when NOPRICE and NOSO are both held.
            t_sys_grid_column_setting col77 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "sale_total",
                title = "销售合计",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex =39,
                operId = ""
            };
            // Tax-exclusive purchase amount, added under COST or NOCOST.
            t_sys_grid_column_setting col78 = new t_sys_grid_column_setting()
            {
                flag = "RptDaysumAnalysis",
                field = "pi_amt_notax",
                title = "不含税采购金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex =40,
                operId = ""
            };

            #region 厂商信息
            // Thanks to short-circuit evaluation, GetIsSupVisible is never called for branch 0000.
            // For any other branch the supplier columns appear only when it returns the string
            // "1".
            if (operBranchNo == "0000" || bs.GetIsSupVisible(operBranchNo) == "1")
            {
                cols.Add(col277);
                cols.Add(col281);
            }
            #endregion

            #region 价格查看权限控制
            // Rights are fetched once and tested with Contains. An operator may hold several
            // rights, and each held right below adds its group of columns.
            var priceGrants = service.GetPriceRights(operId);
            // COST adds all 21 restricted columns and returns, skipping every later check. Without
            // the return, the later groups would add some of the same columns a second time.
            if (priceGrants.Contains(PriceGrantType.COST))
            {
                cols.Add(col16);
                cols.Add(col17);
                cols.Add(col19);
                cols.Add(col21);
                cols.Add(col23);
                cols.Add(col25);
                cols.Add(col27);
                cols.Add(col29);
                cols.Add(col31);
                cols.Add(col33);
                cols.Add(col233);
                cols.Add(col234);
                cols.Add(col35);
                cols.Add(col37);
                cols.Add(col39);
                cols.Add(col41);
                cols.Add(col43);
                cols.Add(col45);
                cols.Add(col49);
                cols.Add(col77);
                cols.Add(col78);
                return;
            }else if(priceGrants.Contains(PriceGrantType.NOCOST)){
                cols.Add(col16);
                cols.Add(col19);
                cols.Add(col78);
            }
            
            // From here the checks are independent ifs, and their groups share no column, so any
            // combination adds each column at most once. Holding NOCOST, NOPRICE, PROFIT, NOSO and
            // NOMOV together yields the same 21 columns as COST, though in a different list order.
            if (priceGrants.Contains(PriceGrantType.NOPRICE)){
                cols.Add(col17);
                cols.Add(col27);
                cols.Add(col29);
                cols.Add(col31);
                cols.Add(col35);
                cols.Add(col45);
            } 

            // PROFIT adds the ending cost, cost adjustment, tax-exclusive ending cost, other
            // amount, sales cost, gross profit, cost price and cost change columns, eight in all.
            if (priceGrants.Contains(PriceGrantType.PROFIT)){
                cols.Add(col33);
                cols.Add(col233);
                cols.Add(col234);
                cols.Add(col37);
                cols.Add(col39);
                cols.Add(col41);
                cols.Add(col43);
                cols.Add(col49);
            }

            // NOSO on its own adds only the wholesale sales amount.
            if (priceGrants.Contains(PriceGrantType.NOSO)){
                cols.Add(col21);
            }

            // NOMOV adds the transfer-in and transfer-out amounts.
            if (priceGrants.Contains(PriceGrantType.NOMOV)){
                cols.Add(col23);
                cols.Add(col25);
            }

            // The sales total needs both rights. For example, rights {NOPRICE, NOSO} add six
            // NOPRICE columns, so_amt and sale_total, eight in all, while NOPRICE alone adds six
            // and no total.
            if (priceGrants.Contains(PriceGrantType.NOPRICE) && priceGrants.Contains(PriceGrantType.NOSO))
            {
                cols.Add(col77);
            }
            #endregion
        }
        
    } 

}
