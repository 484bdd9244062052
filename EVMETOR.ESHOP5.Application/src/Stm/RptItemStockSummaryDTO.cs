/*
 * Defines the item stock summary row and the column controller for its grid. The row adds a
 * purchase price to the stock query fields it inherits. DealColumnsWithOperRights builds eight
 * column definitions up front, all tagged with the flag of the first existing column. It then
 * appends some of them to the caller's list. The in-transit pair goes in first, when a system
 * setting is on. The price-related columns follow, chosen from the operator's price rights. The
 * list is changed in place and nothing is removed from it, so the caller sees the extra columns in
 * the same list object it passed in.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品库存统计
    /// </summary>
    public class RptItemStockSummaryDTO : RptStockQueryItemDTO
    {
        /// <summary>
        /// 单价（进价）
        /// </summary>
        public decimal? price { get; set; }
    }

    /// <summary>
    /// Grid column controller for the item stock summary. It only adds columns, so the columns a
    /// caller passes in always stay visible whatever the operator's rights are.
    /// </summary>
    public class RptItemStockSummaryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 根据操作员的成本价权限、售价权限，对列表中显示的字段进行过滤
        /// </summary>
        public void DealColumnsWithOperRights(string operId,List<t_sys_grid_column_setting> cols)
        {
            // Reading cols[0] means the list must hold at least one column; an empty list throws
            // ArgumentOutOfRangeException before anything is added. Copying its flag puts every
            // added column under the same grid setting as the existing ones.
            string flag = cols[0].flag;
            // Each definition is built even if it is never added. orderIndex runs 14 to 18 here
            // and 21 to 23 further down, while the list order comes from the sequence of Add calls
            // below. operId is left empty on every added column.
            t_sys_grid_column_setting colInPrice = new t_sys_grid_column_setting//进价
            {
                flag = flag,
                field = "price",
                title = "进价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };
            t_sys_grid_column_setting colAvgPrice = new t_sys_grid_column_setting//平均成本价
            {
                flag = flag,
                field = "avg_price",
                title = "平均成本价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            t_sys_grid_column_setting colStockAmt = new t_sys_grid_column_setting//库存金额
            {
                flag = flag,
                field = "stock_amt",
                title = "库存金额",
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
                orderIndex = 16,
                operId = ""
            };
            // The in-transit quantity and combined stock columns are added only when the
            // add_onthewaystock setting is on, whatever the operator's price rights are.
            t_sys_grid_column_setting colOTS = new t_sys_grid_column_setting//机构在途库存
            {
                flag = flag,
                field = "on_the_way_qty",
                title = "机构在途库存",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };
            t_sys_grid_column_setting colSumStock = new t_sys_grid_column_setting//合计库存
            {
                flag = flag,
                field = "sum_stock_qty",
                title = "合计库存",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };

            t_sys_grid_column_setting colStOsAvgPrice = new t_sys_grid_column_setting//零售平均价
            {
                flag = flag,
                field = "stpos_avg_price",
                title = "平均售价",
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
                orderIndex = 21,
                operId = ""
            };
            t_sys_grid_column_setting colStOsAmt = new t_sys_grid_column_setting//零售库存售价金额
            {
                flag = flag,
                field = "stpos_amt",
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
                orderIndex = 22,
                operId = ""
            };
            t_sys_grid_column_setting colNoTaxAmt = new t_sys_grid_column_setting//无税库存金额
            {
                flag = flag,
                field = "nottax_amt",
                title = "不含税库存金额",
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
                orderIndex = 23,
                operId = ""
            };

            OperGrantService operSrv = new OperGrantService();
            // Price rights for this operator. Each right checked below adds its own group of the
            // columns built above.
            List<PriceGrantType> priceTypes = operSrv.GetPriceRights(operId);

            //检查系统参数：add_onthewaystock（将在途库存显示到报表/合计库存=库存+在途库存）是否启用
            ISysSettingService sysSrv = new SysSettingService();
            // When enabled, the two quantity columns go into the list ahead of any price column,
            // because this check runs before the rights checks.
            bool bAddOnTheWayStock = sysSrv.ShowSysVarId("add_onthewaystock");
            if (bAddOnTheWayStock)
            {
                cols.Add(colOTS);
                cols.Add(colSumStock);
            }

            // Full price rights add all six price columns and return at once. The return stops the
            // later checks from adding the same objects a second time. For example, rights holding
            // both PriceInAndOut and PriceIn still give each column exactly once.
            if (priceTypes.Contains(PriceGrantType.PriceInAndOut))
            {
                cols.Add(colInPrice);
                cols.Add(colAvgPrice);
                cols.Add(colStockAmt);
                cols.Add(colStOsAvgPrice);
                cols.Add(colStOsAmt);
                cols.Add(colNoTaxAmt);
                return;
            }
            // Without full rights, the remaining rights combine. For example, PriceIn plus
            // OnlyRetrial yields price, then stpos_avg_price, then stpos_amt, in that order.
            if (priceTypes.Contains(PriceGrantType.PriceIn))
            {
                cols.Add(colInPrice);
            }
            // Cost rights add average cost, stock amount and the tax-free stock amount together.
            if (priceTypes.Contains(PriceGrantType.OnlyCost))
            {
                cols.Add(colAvgPrice);
                cols.Add(colStockAmt);
                cols.Add(colNoTaxAmt);
            }
            // This right adds the two sale-price columns: average sale price and stock amount at
            // sale price.
            if (priceTypes.Contains(PriceGrantType.OnlyRetrial))
            {
                cols.Add(colStOsAvgPrice);
                cols.Add(colStOsAmt);
            }
        }

    }
}
