using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;

using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Adds the amount columns of the monthly stock-movement grid. Which ones appear depends on the
    /// operator's price rights. Columns set up by the base class are left as they are.
    /// </summary>
    public class RptMonthJXCAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs before any amount column is appended, so it never sees these
            // columns.
            base.DealColumnsWithOperRights(operId, cols);

            var stockMgr = new OperGrantService();
            // Each column is built fresh on every call, so one operator's columns never share an
            // object with another call. The position comes from orderIndex, not from the order of
            // the Add calls below.
            var settleAmt = new t_sys_grid_column_setting
            {
                field = "so_amt",
                title = "批发金额",
                width = 80,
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
                operId = "",
            };
            var costAmt = new t_sys_grid_column_setting
            {
                field = "avg_cost_amt",
                title = "销售成本",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 24,
                operId = "",
            };
            var initAmt = new t_sys_grid_column_setting
            {
                field = "init_amt",
                title = "期初成本金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = "",
            };
            var piAmt = new t_sys_grid_column_setting
            {
                field = "pi_amt",
                title = "采购金额",
                width = 80,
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
                operId = "",
            };
            var posAmt = new t_sys_grid_column_setting
            {
                field = "pos_amt",
                title = "pos金额",
                width = 80,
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
                operId = "",
            };
            var costchangeamt = new t_sys_grid_column_setting
            {
                field = "cost_change_amt",
                title = "成本调整金额",
                width = 80,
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
                operId = "",
            };
            var ooAmt = new t_sys_grid_column_setting
            {
                field = "oo_amt",
                title = "其它金额",
                width = 80,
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
                operId = "",
            };

            // This is the only column here that sets flag; the others keep the default value.
            var piNotTaxAmt = new t_sys_grid_column_setting
            {
                flag = "RptMonthJXCAnalysis",
                field = "pi_nottax_amt",
                title = "不含税采购金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 37,
                operId = "",
            };
            var moCostAmt = new t_sys_grid_column_setting
            {
                field = "mo_cost_amt",
                title = "调出成本金额",
                width = 100,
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
                operId = "",
            };
            var miCostAmt = new t_sys_grid_column_setting
            {
                field = "mi_cost_amt",
                title = "调入成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 39,
                operId = "",
            };
            var ooCostAmt = new t_sys_grid_column_setting
            {
                field = "oo_cost_amt",
                title = "其他成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 40,
                operId = "",
            };
            // PriceGrantType.满 adds every amount column and returns at once, so none of the checks
            // below can add a column a second time. The other rights are independent of each
            // other. An operator holding several of them gets the union. Each column belongs to
            // exactly one block, so no column is ever added twice. An operator with none of these
            // rights gets no amount columns.
            var priceGrants = stockMgr.GetPriceRights(operId);
            if (priceGrants.Contains(PriceGrantType.满))
            {
                cols.Add(settleAmt);
                cols.Add(initAmt);
                cols.Add(piAmt);
                cols.Add(costAmt);
                cols.Add(moCostAmt);
                cols.Add(miCostAmt);
                cols.Add(ooCostAmt);
                cols.Add(posAmt);
                cols.Add(ooAmt);
                cols.Add(costchangeamt);
                cols.Add(piNotTaxAmt);
                return;
            }

            // 零售 adds only the POS amount.
            if (priceGrants.Contains(PriceGrantType.零售))
            {
                cols.Add(posAmt);
            }
            // 进价 adds the cost-side columns: other amount, cost change, sales cost, transfer-out
            // and transfer-in cost, other cost and opening cost.
            if (priceGrants.Contains(PriceGrantType.进价))
            {
                cols.Add(ooAmt);
                cols.Add(costchangeamt);
                cols.Add(costAmt);
                cols.Add(moCostAmt);
                cols.Add(miCostAmt);
                cols.Add(ooCostAmt);
                cols.Add(initAmt);

            }
            // 批发 adds only so_amt.
            if (priceGrants.Contains(PriceGrantType.批发))
            {
                cols.Add(settleAmt);
            }
            // 厂家 is the only right, apart from 满, that adds the purchase amounts, both with and
            // without tax.
            if (priceGrants.Contains(PriceGrantType.厂家))
            {
                cols.Add(piAmt);
                cols.Add(piNotTaxAmt);
            }
        }
    }
}
