/*
 * Adds supplier and price-related columns to the per-branch stock summary grid according to the
 * logged-in operator. The supplier name column depends on the operator's branch: operator id
 * "1001" is treated as branch "0000", and any other operator uses the branch_no of the record
 * loaded for it. The six price columns come in three pairs (cost price with stock amount, sale
 * price with sale amount, wholesale price with wholesale amount), each pair tied to one
 * PriceGrantType; ALL grants every pair. Everything happens in place on the list passed in, after
 * the base class has processed it.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM {
    /// <summary>
    /// Column control for the grid that shows RptTryStockQueryStockSummaryDTO rows.
    /// </summary>
    public class RptTryStockQueryStockSummaryGridColumnCtrl : BaseGridColumnCtrl {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols) {
            // Shared processing runs first; the columns below are appended after it.
            base.DealColumnsWithOperRights(operId, cols);

            BranchService branchService = new BranchService();
            OperService operService = new OperService();
            // The operator record is loaded for every id, including "1001", though only other ids
            // read its branch_no.
            t_sys_operator loginOper = operService.GetOperator(operId);
            // Example: id "1001" yields "0000" whatever its record holds; an operator whose record
            // has branch_no "0003" yields "0003".
            string userBranch = operId == "1001" ? "0000" : loginOper.branch_no;
            // Unlike the price columns, sup_name is left-aligned, has no formatter and leaves
            // sortable and checkbox as empty strings; orderIndex 25 places it after them.
            t_sys_grid_column_setting sup_name = new t_sys_grid_column_setting() {
                flag = "RptTryStockQueryStockSummary",
                field = "sup_name",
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
                orderIndex = 25,
                operId = ""
            };

            // Cost price and stock amount form the COSTPRICE pair (orderIndex 11 and 12).
            t_sys_grid_column_setting costprice = new t_sys_grid_column_setting() {
                flag = "RptTryStockQueryStockSummary",
                field = "cost_price",
                title = "成本价",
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
                orderIndex = 11,
                operId = ""
            };

            t_sys_grid_column_setting stockamt = new t_sys_grid_column_setting() {
                flag = "RptTryStockQueryStockSummary",
                field = "stock_amt",
                title = "库存金额",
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
                orderIndex = 12,
                operId = ""
            };

            // Sale price and its amount form the SALEPRICE pair (orderIndex 13 and 14).
            t_sys_grid_column_setting saleprice = new t_sys_grid_column_setting() {
                flag = "RptTryStockQueryStockSummary",
                field = "sale_price",
                title = "售价",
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
                orderIndex = 13,
                operId = ""
            };

            t_sys_grid_column_setting stocksale = new t_sys_grid_column_setting() {
                flag = "RptTryStockQueryStockSummary",
                field = "stock_sale",
                title = "售价金额",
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
                orderIndex = 14,
                operId = ""
            };

            // Wholesale price and its amount form the BASEPRICE pair (orderIndex 15 and 16).
            t_sys_grid_column_setting baseprice = new t_sys_grid_column_setting() {
                flag = "RptTryStockQueryStockSummary",
                field = "base_price",
                title = "批发价",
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
                orderIndex = 15,
                operId = ""
            };

            t_sys_grid_column_setting stockbase = new t_sys_grid_column_setting() {
                flag = "RptTryStockQueryStockSummary",
                field = "stock_base",
                title = "批发金额",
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
                orderIndex = 16,
                operId = ""
            };
            // Branch "0000" sees the supplier column without asking BranchService; for other
            // branches it appears only when GetIsSupVisible returns exactly "1".
            if(userBranch == "0000" || branchService.GetIsSupVisible(userBranch) == "1") {
                cols.Add(sup_name);
            }            

            OperGrantService grantService = new OperGrantService();
            List<PriceGrantType> grantTypes = grantService.GetPriceRights(operId);
            // ALL adds all six price columns in orderIndex order.
            if(grantTypes.Contains(PriceGrantType.ALL)) {
                cols.Add(costprice);
                cols.Add(stockamt);
                cols.Add(saleprice);
                cols.Add(stocksale);
                cols.Add(baseprice);
                cols.Add(stockbase);
            } else {
                // Without ALL each right is checked on its own, so rights combine: COSTPRICE plus
                // BASEPRICE adds cost_price, stock_amt, base_price and stock_base but not the sale
                // pair.
                if(grantTypes.Contains(PriceGrantType.COSTPRICE)) {
                    cols.Add(costprice);
                    cols.Add(stockamt);
                }
                if(grantTypes.Contains(PriceGrantType.SALEPRICE)) {
                    cols.Add(saleprice);
                    cols.Add(stocksale);
                }
                if(grantTypes.Contains(PriceGrantType.BASEPRICE)) {
                    cols.Add(baseprice);
                    cols.Add(stockbase);
                }
            }
        }
    }
}
