/*
 * Builds the grid columns an operator may see in the branch item report. The base class fills cols
 * first. This override then appends price columns according to the operator's price rights from
 * OperGrantService. Last, it adds the main supplier column when the operator's branch is head
 * office "0000" or that branch's supplier visibility flag is "1". cols is changed in place, and an
 * operator holding the 全部 right gets every price column without the separate checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 门店商品查询报表的列定义
    /// </summary>
    public class RptBranchItemQueryGridColumnCtrl : BaseGridColumnCtrl
    {

        /// <summary>
        /// 处理被授权的列
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base class adds its own columns first, and the price columns are appended after
            // them.
            base.DealColumnsWithOperRights(operId, cols);


            // New service instances are created on each call, and none is kept between calls.
            BranchService branchService = new BranchService();
            OperService operService = new OperService();
            t_sys_operator operModel = operService.GetOperator(operId);
            // Operator "1001" is treated as head office "0000" whatever branch it is stored with.
            // For any other operator, a missing operator record makes operModel null and this line
            // throws.
            string branchNO = operId == "1001" ? "0000" : operModel.branch_no;

            #region 定义列
            // Price columns take positions 7 to 16, and the main supplier column takes 22.
            t_sys_grid_column_setting purchasePriceCol = new t_sys_grid_column_setting { flag = "RptBranchItemQuery", field = "price", title = "进货价", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting salePriceCol = new t_sys_grid_column_setting { flag = "RptBranchItemQuery", field = "sale_price", title = "零售价", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting baseCol = new t_sys_grid_column_setting { flag = "RptBranchItemQuery", field = "base_price", title = "批发价", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            t_sys_grid_column_setting vipCol = new t_sys_grid_column_setting { flag = "RptBranchItemQuery", field = "vip_price", title = "会员价", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting schemeprice = new t_sys_grid_column_setting { flag = "RptBranchItemQuery", field = "scheme_price", title = "配送价", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            // The minimum price column is narrower than the other price columns, 79 instead of 86.
            t_sys_grid_column_setting minpriceCol = new t_sys_grid_column_setting { flag = "RptBranchItemQuery", field = "sale_min_price", title = "最低限价", width = 79, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            // The member price 2 to 5 columns bind vip_price2 to vip_price5, which the report
            // query reads from the branch price row.
            t_sys_grid_column_setting vip2Col = new t_sys_grid_column_setting { flag = "RptBranchItemQuery", field = "vip_price2", title = "会员价2", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            t_sys_grid_column_setting vip3Col = new t_sys_grid_column_setting { flag = "RptBranchItemQuery", field = "vip_price3", title = "会员价3", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            t_sys_grid_column_setting vip4Col = new t_sys_grid_column_setting { flag = "RptBranchItemQuery", field = "vip_price4", title = "会员价4", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting vip5Col = new t_sys_grid_column_setting { flag = "RptBranchItemQuery", field = "vip_price5", title = "会员价5", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            // Every column carries the flag "RptBranchItemQuery" and an empty operId. The main
            // supplier column is left aligned with no formatter, while the price columns are right
            // aligned and formatted as "price".
            t_sys_grid_column_setting mSupcustCol = new t_sys_grid_column_setting { flag = "RptBranchItemQuery", field = "main_supcust", title = "主供应商", width = 120, align = "left", halign = "center", formatter = "", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 22, operId = "" };

            #endregion 定义列
            OperGrantService operGrantService = new OperGrantService();
            // Each price kind is checked with Contains, so one operator can hold several rights at
            // once.
            List<PriceGrantType> setting = operGrantService.GetPriceRights(operId);
            // The 全部 right returns early after adding all price columns and applying the supplier
            // check.
            if(setting.Contains(PriceGrantType.全部))
            {
                // Columns are added in a different order from their orderIndex values, for example
                // base_price (9) comes after scheme_price (11).
                cols.Add(purchasePriceCol);
                cols.Add(salePriceCol);
                cols.Add(vipCol);
                cols.Add(schemeprice);
                cols.Add(baseCol);
                cols.Add(minpriceCol);
                cols.Add(vip2Col);
                cols.Add(vip3Col);
                cols.Add(vip4Col);
                cols.Add(vip5Col);
                // For "0000" the || short-circuits, so GetIsSupVisible is called only for other
                // branches. Any value other than "1" hides the column.
                if(branchNO=="0000" || branchService.GetIsSupVisible(branchNO) == "1")
                {
                    cols.Add(mSupcustCol);
                }
                // Returning here stops the per-right checks below from adding the same columns a
                // second time.
                return;
            }

            // Without 全部, each right adds only its own columns. An operator with none of these
            // rights gets no price columns.
            if (setting.Contains(PriceGrantType.进货价))
            { // 可显示进货价
                cols.Add(purchasePriceCol);
            }
            if(setting.Contains(PriceGrantType.零售价))
            { // 可显示零售价
                cols.Add(salePriceCol);
            }
            // The single 会员价 right shows all five member price columns, vip_price to vip_price5.
            if (setting.Contains(PriceGrantType.会员价))
            { // 可显示会员价
                cols.Add(vipCol);
                cols.Add(vip2Col);
                cols.Add(vip3Col);
                cols.Add(vip4Col);
                cols.Add(vip5Col);
            }
            // The cost price right is what unlocks the minimum price column; no cost column is
            // shown in this report.
            if (setting.Contains(PriceGrantType.成本价))
            { // 可显示最低限价
                cols.Add(minpriceCol);
            }
            if (setting.Contains(PriceGrantType.批发价))
            { // 可显示批发价
                cols.Add(baseCol);
            }
            // Example: the rights 零售价 and 配送价 add only sale_price and then scheme_price.
            if (setting.Contains(PriceGrantType.配送价))
            { // 可显示配送价
                cols.Add(schemeprice);
            }
            // 总部，或分支机构档案中设置为显示供应商时，显示主供应商列
            if(branchNO=="0000" || branchService.GetIsSupVisible(branchNO) == "1")
            { 
                // The supplier column is added after all price columns, whichever rights are held.
                cols.Add(mSupcustCol);
            }

        }

    }
}
