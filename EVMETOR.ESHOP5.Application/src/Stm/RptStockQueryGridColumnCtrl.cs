/*
 * Appends price and stock columns to a caller-supplied grid column list for stock query reports.
 * Which columns are added depends on the grid flag given at construction, the operator's price
 * rights and two system switches. For three flags the public method hands off to a helper that
 * adds at most two amount columns. For every other flag it builds a fixed set of column templates,
 * moves some of them to other order positions per flag, and then appends the subset that the
 * operator's rights allow. The grid flag is the only state the two methods share, and the list
 * passed in is changed in place.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Implements IGridColumnCtrl for the stock query report grids. One instance serves one grid,
    /// because every decision below is keyed on the stored gridFlag string.
    /// </summary>
    public class RptStockQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Report grid identifier that selects every branch below. It is also copied into the flag
        /// property of each column built here, so added columns carry the grid they were made for.
        /// </summary>
        string gridFlag;

        /// <summary>
        /// Leaves gridFlag null. With a null flag, DealColumnsWithOperRights matches no case in
        /// either switch and appends nothing, though it still builds the templates and queries the
        /// rights and setting services.
        /// </summary>
        public RptStockQueryGridColumnCtrl()
        {
        }

        /// <summary>
        /// Stores the grid flag that DealColumnsWithOperRights later compares against the report
        /// names in its switch statements.
        /// </summary>
        public RptStockQueryGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        //个别报表权限未通过处理列
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The season, price-feature and age grids use different amount fields (stock_cost_amt,
            // stock_sale_amt) and a much shorter rule set. They are handled entirely by
            // DealColumnsHidden, and the return skips all the template building and service calls
            // below.
            if (gridFlag == "RptStockQuerySeason" ||
                gridFlag == "RptStockQueryPriceFeature" ||
                gridFlag == "RptStockQueryAge")
            {
                DealColumnsHidden(operId, cols);
                return;
            }
            // Every template below shares this value: columns added to the RptStockQueryWS grid
            // come out with sortable "0", and columns for all other flags get "1". The
            // RptStockQueryWSNoneSubSum grid is not covered by this test, so its columns stay
            // sortable.
            string sortable = gridFlag == "RptStockQueryWS" ? "0" : "1";
            // Each template starts with a default orderIndex that the first switch may overwrite
            // for specific flags. Flags without an override, such as RptStockQueryClass for the
            // cost price column, keep these defaults, and several templates share the same default
            // value.
            t_sys_grid_column_setting colCostPrice = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "cost_price",
                title = "成本价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = "",
            };

            // Default orderIndex 12 equals the share column below. Each override in the first
            // switch moves the two together, so the amount and its percentage always get the same
            // position.
            t_sys_grid_column_setting colStockAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "stock_amt",
                title = "库存金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = "",
            };

            // Percentage of stock amount. It is appended only for the class and big-class grids,
            // and always next to colStockAmt.
            t_sys_grid_column_setting colStockAmtPer = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "stock_cost_per",
                title = "库存金额占比",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = "",
            };
            // Sale-price share column. Its orderIndex 23 is never overridden, and it is appended
            // only for the class and big-class grids together with colStPosAmt.
            t_sys_grid_column_setting colStockSalePer = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "stock_sale_per",
                title = "库存售价金额占比",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 23,
                operId = "",
            };

            // Sale price and sale amount (next template) are always appended as a pair, in every
            // branch that adds them.
            t_sys_grid_column_setting colSalePrice = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "sale_price",
                title = "售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = "",
            };

            t_sys_grid_column_setting colStockSale = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "stock_sale",
                title = "售价金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = "",
            };

            // Wholesale price and amount pair. Only the two WS grids ever append these, either
            // through ViewStockAmt1 or through ViewBase1.
            t_sys_grid_column_setting colBasePrice = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "base_price",
                title = "批发价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = "",
            };

            t_sys_grid_column_setting colStockBase = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "stock_base",
                title = "批发金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = "",
            };

            // Purchase price and amount pair, shared by the WS and barcode grids. Without
            // ViewStockAmt1 they require ViewStockAmt2.
            t_sys_grid_column_setting colInPrice = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "in_price",
                title = "进价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = "",
            };

            t_sys_grid_column_setting colStockIn = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "stock_in",
                title = "进价金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = "",
            };

            // Single in-transit quantity column, used by the item, supplier, class, big-class,
            // brand and branch grids when the add_onthewaystock switch is on. The WS grids use the
            // two split in-transit columns below instead.
            t_sys_grid_column_setting onTheWayQty = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "on_the_way_qty",
                title = "机构在途库存",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = "",
            };

            // Defaults 41 and 42 for the two split in-transit columns apply to no grid that adds
            // them. Both WS flags reassign them in the first switch (29/30 for RptStockQueryWS,
            // 26/27 for the none-sub-sum grid).
            t_sys_grid_column_setting dcmOtwQty = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "dcm_otw_qty",
                title = "配送在途库存(机构)",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 41,
                operId = "",
            };

            t_sys_grid_column_setting piOtwQty = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "pi_otw_qty",
                title = "采购在途库存",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 42,
                operId = "",
            };

            // Total stock column that accompanies whichever in-transit columns are added. Every
            // grid that appends it gets it only while add_onthewaystock is on.
            t_sys_grid_column_setting sumStockQty = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "sum_stock_qty",
                title = "合计库存",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 20,
                operId = "",
            };

            // Amount excluding tax. Wherever it is added, it goes in with colStockAmt, under
            // ViewStockAmt1 or ViewCost.
            t_sys_grid_column_setting colNotTaxAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "nottax_amt",
                title = "不含税库存金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 40,
                operId = "",
            };

            // Average sale price, appended only for RptStockQueryItem, under ViewStockAmt1 or
            // ViewSaleAmt1. Its orderIndex 22 is never overridden.
            t_sys_grid_column_setting colStPosAvgPrice = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "stpos_avg_price",
                title = "平均售价",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = "",
            };
            // Stock value at sale price. The item, supplier, class, big-class, brand and branch
            // grids add it under ViewStockAmt1 or ViewSaleAmt1, at its default position 22.
            t_sys_grid_column_setting colStPosAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "stpos_amt",
                title = "库存售价金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = "",
            };

            // Purchase-to-sale difference amount, appended only for the two barcode grids. It
            // needs ViewStockAmt1, or both ViewSaleAmt1 and ViewCost.
            t_sys_grid_column_setting colSaleAmtDiff = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "sale_amt_diff",
                title = "进销差价金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = "",
            };

            // Difference rate and the difference amount (next template) are added as a pair, only
            // for RptStockQueryWS and RptStockQueryBranch, and only while multi_warehouse is on.
            t_sys_grid_column_setting colSaleRateDiff = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "cj_price_rate",
                title = "差价率",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = "",
            };

            t_sys_grid_column_setting colSaleAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "cj_amt",
                title = "差价金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = sortable,
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = "",
            };

            // Rights are looked up on every call, so the added columns reflect the operator's
            // current grants. Each branch below tests membership in this list with Contains.
            OperGrantService ogSvc = new OperGrantService();
            List<PriceGrantType> priceRights = ogSvc.GetPriceRights(operId);

            ISysSettingService svcSys = new SysSettingService();
            // Both system switches are read for every flag that reaches this point, even for grids
            // that consult neither of them.
            bool addOnTheWayOpen = svcSys.ShowSysVarId("add_onthewaystock");
            bool multiWareOpen = svcSys.ShowSysVarId("multi_warehouse");
            // First pass: only reorders templates by setting orderIndex. Flags not listed keep the
            // defaults. Example: for RptStockQueryWS the cost price moves from 11 to 20, so all
            // price columns follow position 20 onward.
            switch (gridFlag)
            {
                // Places the in-transit, total and difference columns after the price columns (29
                // to 32). The three difference columns share 32.
                case "RptStockQueryWS":
                    colCostPrice.orderIndex = 20;
                    colStockAmt.orderIndex = 21;
                    colStockAmtPer.orderIndex = 21;
                    colSalePrice.orderIndex = 22;
                    colStockSale.orderIndex = 23;
                    colBasePrice.orderIndex = 24;
                    colStockBase.orderIndex = 25;
                    colInPrice.orderIndex = 26;
                    colStockIn.orderIndex = 27;
                    colNotTaxAmt.orderIndex = 28;
                    dcmOtwQty.orderIndex = 29;
                    piOtwQty.orderIndex = 30;
                    sumStockQty.orderIndex = 31;
                    colSaleAmtDiff.orderIndex = 32;
                    colSaleRateDiff.orderIndex = 32;
                    colSaleAmt.orderIndex = 32;
                    break;
                // Item grid: moves the stock amount and its share to 9 and the in-transit and
                // total quantities to 11 and 12. Other columns keep their defaults.
                case "RptStockQueryItem":
                    colStockAmt.orderIndex = 9;
                    colStockAmtPer.orderIndex = 9;
                    onTheWayQty.orderIndex = 11;
                    sumStockQty.orderIndex = 12;
                    break;
                // Same sequence as RptStockQueryWS shifted three positions lower (17 to 28). The
                // difference columns are not reassigned because the second switch adds them only
                // for RptStockQueryWS.
                case "RptStockQueryWSNoneSubSum":
                    colCostPrice.orderIndex = 17;
                    colStockAmt.orderIndex = 18;
                    colStockAmtPer.orderIndex = 18;
                    colSalePrice.orderIndex = 19;
                    colStockSale.orderIndex = 20;
                    colBasePrice.orderIndex = 21;
                    colStockBase.orderIndex = 22;
                    colInPrice.orderIndex = 23;
                    colStockIn.orderIndex = 24;
                    colNotTaxAmt.orderIndex = 25;
                    dcmOtwQty.orderIndex = 26;
                    piOtwQty.orderIndex = 27;
                    sumStockQty.orderIndex = 28;
                    break;
                // The five summary grids share one layout: amount and share at 5, in-transit 7,
                // total 8, difference columns 9. Not every one of these grids appends every column
                // placed here.
                case "RptStockQuerySupply":
                case "RptStockQueryClass":
                case "RptStockQueryBigClass":
                case "RptStockQueryBrand":
                case "RptStockQueryBranch":
                    colStockAmt.orderIndex = 5;
                    colStockAmtPer.orderIndex = 5;
                    onTheWayQty.orderIndex = 7;
                    sumStockQty.orderIndex = 8;
                    colSaleAmtDiff.orderIndex = 9;
                    colSaleRateDiff.orderIndex = 9;
                    colSaleAmt.orderIndex = 9;
                    break;
                // Barcode layout: cost 18, amount 19, not-tax 20, differences 21, sale price 22,
                // and sale amount with the purchase columns sharing 23.
                case "RptStockQueryBarcode":
                case "RptStockQueryBarcodeGroup":
                    colCostPrice.orderIndex = 18;
                    colStockAmt.orderIndex = 19;
                    colStockAmtPer.orderIndex = 19;
                    colNotTaxAmt.orderIndex = 20;
                    colSaleAmtDiff.orderIndex = 21;
                    colSaleRateDiff.orderIndex = 21;
                    colSaleAmt.orderIndex = 21;
                    colSalePrice.orderIndex = 22;
                    colStockSale.orderIndex = 23;
                    colInPrice.orderIndex = 23;
                    colStockIn.orderIndex = 23;
                    break;
            }

            // Second pass: appends the templates allowed for this grid. In most grids the broad
            // ViewStockAmt1 right adds every price column at once, and otherwise each narrower
            // right adds only its own group.
            switch (gridFlag)
            {
                case "RptStockQueryWS":
                case "RptStockQueryWSNoneSubSum":
                    // Split in-transit and total columns go in first, whenever the
                    // add_onthewaystock switch is on, regardless of price rights.
                    if (addOnTheWayOpen == true)
                    {
                        cols.Add(dcmOtwQty);
                        cols.Add(piOtwQty);
                        cols.Add(sumStockQty);
                    }
                    // The two WS flags share this case, but the difference columns are limited to
                    // RptStockQueryWS by the explicit flag test.
                    if (multiWareOpen == true && gridFlag == "RptStockQueryWS")
                    {
                        // Difference columns need either the full stock-amount right or both sale
                        // and cost rights. Example: rights {ViewSaleAmt1} alone fail both tests,
                        // so neither difference column is added.
                        if (priceRights.Contains(PriceGrantType.ViewStockAmt1) || (priceRights.Contains(PriceGrantType.ViewSaleAmt1) && priceRights.Contains(PriceGrantType.ViewCost)))
                        {
                            cols.Add(colSaleRateDiff);
                            cols.Add(colSaleAmt);
                        }
                    }
                    // ViewStockAmt1 adds all nine price columns. In the else path each right adds
                    // its own group. Example: {ViewCost, ViewBase1} gives cost price, stock
                    // amount, not-tax amount, wholesale price and wholesale amount.
                    if (priceRights.Contains(PriceGrantType.ViewStockAmt1))
                    {
                        //增加成本金额
                        cols.Add(colCostPrice);
                        cols.Add(colStockAmt);
                        //增加售价金额
                        cols.Add(colSalePrice);
                        cols.Add(colStockSale);
                        //增加批发价金额
                        cols.Add(colBasePrice);
                        cols.Add(colStockBase);
                        //增加进价金额
                        cols.Add(colInPrice);
                        cols.Add(colStockIn);
                        //增加不含税库存金额
                        cols.Add(colNotTaxAmt);
                    }
                    else
                    {
                        if (priceRights.Contains(PriceGrantType.ViewSaleAmt1))
                        {
                            //增加售价金额
                            cols.Add(colSalePrice);
                            cols.Add(colStockSale);
                        }
                        if (priceRights.Contains(PriceGrantType.ViewCost))
                        {
                            //增加成本金额
                            cols.Add(colCostPrice);
                            cols.Add(colStockAmt);
                            //增加不含税库存金额
                            cols.Add(colNotTaxAmt);
                        }
                        if (priceRights.Contains(PriceGrantType.ViewBase1))
                        {
                            cols.Add(colBasePrice);
                            cols.Add(colStockBase);
                        }
                        // Purchase price columns in the else path depend on ViewStockAmt2 and on
                        // no other right.
                        if (priceRights.Contains(PriceGrantType.ViewStockAmt2))
                        {
                            cols.Add(colInPrice);
                            cols.Add(colStockIn);
                        }
                    }
                    break;
                // Both branches add the same single column, so either ViewStockAmt1 or ViewCost
                // shows the stock amount. This flag has no order override, so the column keeps
                // orderIndex 12 and sortable "1".
                case "RptStockQueryWSItemSubnoSum":
                    if (priceRights.Contains(PriceGrantType.ViewStockAmt1))
                    {
                        cols.Add(colStockAmt);
                    }
                    else if (priceRights.Contains(PriceGrantType.ViewCost))
                    {
                        cols.Add(colStockAmt);
                    }
                    break;
                // Item grid adds the average sale price and stock sale amount alongside the cost
                // amounts. In-transit columns come first, when the switch is on.
                case "RptStockQueryItem":
                    if (addOnTheWayOpen == true)
                    {
                        cols.Add(onTheWayQty);
                        cols.Add(sumStockQty);
                    }
                    if (priceRights.Contains(PriceGrantType.ViewStockAmt1))
                    {
                        cols.Add(colStockAmt);
                        cols.Add(colNotTaxAmt);
                        cols.Add(colStPosAvgPrice);
                        cols.Add(colStPosAmt);
                    }
                    else
                    {
                        if (priceRights.Contains(PriceGrantType.ViewCost))
                        {
                            cols.Add(colStockAmt);
                            cols.Add(colNotTaxAmt);
                        }
                        if (priceRights.Contains(PriceGrantType.ViewSaleAmt1))
                        {
                            cols.Add(colStPosAvgPrice);
                            cols.Add(colStPosAmt);
                        }
                        // Removes columns already in the caller's list whose field contains
                        // avg_price and whose title is the average cost price. colStPosAvgPrice
                        // has a different title and survives. This runs only when the operator has
                        // neither ViewStockAmt1 nor ViewCost.
                        if (!priceRights.Contains(PriceGrantType.ViewCost))
                        {
                            cols.RemoveAll(m => m.field.Contains("avg_price") && m.title.Contains("平均成本价"));
                        }
                    }
                    break;
                // Supplier grid: like brand, but with no multi-warehouse difference columns and no
                // percentage columns.
                case "RptStockQuerySupply":
                    if (addOnTheWayOpen == true)
                    {
                        cols.Add(onTheWayQty);
                        cols.Add(sumStockQty);
                    }
                    if (priceRights.Contains(PriceGrantType.ViewStockAmt1))
                    {
                        cols.Add(colStockAmt);
                        cols.Add(colNotTaxAmt);
                        cols.Add(colStPosAmt);
                    }
                    else
                    {
                        if (priceRights.Contains(PriceGrantType.ViewCost))
                        {
                            cols.Add(colStockAmt);
                            cols.Add(colNotTaxAmt);
                        }
                        if (priceRights.Contains(PriceGrantType.ViewSaleAmt1))
                        {
                            cols.Add(colStPosAmt);
                        }
                    }
                    break;
                // Class and big-class grids also add the two percentage share columns. Each share
                // travels with its amount: the stock share with ViewCost, the sale share with
                // ViewSaleAmt1.
                case "RptStockQueryClass":
                case "RptStockQueryBigClass":
                    if (addOnTheWayOpen == true)
                    {
                        cols.Add(onTheWayQty);
                        cols.Add(sumStockQty);
                    }
                    if (priceRights.Contains(PriceGrantType.ViewStockAmt1))
                    {
                        cols.Add(colStockAmt);
                        cols.Add(colStockAmtPer);
                        cols.Add(colNotTaxAmt);
                        cols.Add(colStPosAmt);
                        cols.Add(colStockSalePer);
                    }
                    else
                    {
                        if (priceRights.Contains(PriceGrantType.ViewCost))
                        {
                            cols.Add(colStockAmt);
                            cols.Add(colStockAmtPer);
                            cols.Add(colNotTaxAmt);
                        }
                        if (priceRights.Contains(PriceGrantType.ViewSaleAmt1))
                        {
                            cols.Add(colStPosAmt);
                            cols.Add(colStockSalePer);
                        }
                    }
                    break;
                // Brand and branch share the same rules. The multi-warehouse difference columns
                // apply only to RptStockQueryBranch.
                case "RptStockQueryBrand":
                case "RptStockQueryBranch":
                    if (addOnTheWayOpen == true)
                    {
                        cols.Add(onTheWayQty);
                        cols.Add(sumStockQty);
                    }
                    // Same right test as the WS grid: ViewStockAmt1, or both ViewSaleAmt1 and
                    // ViewCost, allows the difference rate and amount.
                    if (multiWareOpen == true && gridFlag == "RptStockQueryBranch")
                    {
                        if (priceRights.Contains(PriceGrantType.ViewStockAmt1) || (priceRights.Contains(PriceGrantType.ViewSaleAmt1) && priceRights.Contains(PriceGrantType.ViewCost)))
                        {
                            cols.Add(colSaleRateDiff);
                            cols.Add(colSaleAmt);
                        }
                    }
                    if (priceRights.Contains(PriceGrantType.ViewStockAmt1))
                    {
                        cols.Add(colStockAmt);
                        cols.Add(colNotTaxAmt);
                        cols.Add(colStPosAmt);
                    }
                    else
                    {
                        if (priceRights.Contains(PriceGrantType.ViewCost))
                        {
                            cols.Add(colStockAmt);
                            cols.Add(colNotTaxAmt);
                        }
                        if (priceRights.Contains(PriceGrantType.ViewSaleAmt1))
                        {
                            cols.Add(colStPosAmt);
                        }
                    }
                    break;
                // Barcode grids add no in-transit columns and consult neither system switch. Only
                // price rights decide what is added.
                case "RptStockQueryBarcode":
                case "RptStockQueryBarcodeGroup":
                    if (priceRights.Contains(PriceGrantType.ViewStockAmt1))
                    {
                        cols.Add(colCostPrice);
                        cols.Add(colStockAmt);
                        cols.Add(colNotTaxAmt);
                        cols.Add(colSaleAmtDiff);
                        cols.Add(colSalePrice);
                        cols.Add(colStockSale);
                        cols.Add(colInPrice);
                        cols.Add(colStockIn);
                    }
                    else
                    {
                        if (priceRights.Contains(PriceGrantType.ViewSaleAmt1))
                        {
                            cols.Add(colSalePrice);
                            cols.Add(colStockSale);
                        }
                        if (priceRights.Contains(PriceGrantType.ViewCost))
                        {
                            cols.Add(colCostPrice);
                            cols.Add(colStockAmt);
                            cols.Add(colNotTaxAmt);
                        }
                        // The difference amount compares sale and cost values, so it needs both
                        // rights. Example: {ViewSaleAmt1, ViewCost} adds sale price, sale amount,
                        // cost price, stock amount, not-tax amount and then the difference.
                        if (priceRights.Contains(PriceGrantType.ViewSaleAmt1) && priceRights.Contains(PriceGrantType.ViewCost))
                        {
                            cols.Add(colSaleAmtDiff);
                        }
                        if (priceRights.Contains(PriceGrantType.ViewStockAmt2))
                        {
                            cols.Add(colInPrice);
                            cols.Add(colStockIn);
                        }
                    }
                    break;
            }
        }
        //历史记录的价格列隐藏处理
        void DealColumnsHidden(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Handles the season, price-feature and age grids with their own field names, fixed
            // positions 3 and 5, and sortable "1" regardless of the flag.
            t_sys_grid_column_setting colStockAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "stock_cost_amt",
                title = "库存金额",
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
                orderIndex = 3,
                operId = "",
            };

            t_sys_grid_column_setting colSaleAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "stock_sale_amt",
                title = "库存售价金额",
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
                orderIndex = 5,
                operId = "",
            };
            // Rights are read the same way as in the public method. An empty rights list adds
            // neither column.
            OperGrantService ogSvc = new OperGrantService();
            List<PriceGrantType> priceRights = ogSvc.GetPriceRights(operId);
            // With ViewStockAmt1 both columns are added and the method returns. Without the
            // return, an operator who also holds ViewCost or ViewSaleAmt1 would get the same
            // template appended a second time.
            if (priceRights.Contains(PriceGrantType.ViewStockAmt1))
            {
                cols.Add(colStockAmt);
                cols.Add(colSaleAmt);
                return;
            }
            // Without the full right, the cost amount column depends on ViewCost alone, and the
            // sale amount column on ViewSaleAmt1 alone.
            if (priceRights.Contains(PriceGrantType.ViewCost))
            {
                cols.Add(colStockAmt);
            }
            if (priceRights.Contains(PriceGrantType.ViewSaleAmt1))
            {
                cols.Add(colSaleAmt);
            }
        }
    }
}
