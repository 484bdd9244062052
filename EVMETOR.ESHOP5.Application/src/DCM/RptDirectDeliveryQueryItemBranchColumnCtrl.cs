/*
 * Appends price-dependent columns to the RptDirectDeliveryQueryItemBranch grid according to the
 * operator's price rights. Holding 全部 adds all seven definitions. Otherwise 配送价 and 售价 are checked
 * independently, so holding both gives the same seven columns, though in a different list order.
 * The definitions are created fresh on each call and are only appended. An operator with neither
 * right, and without 全部, leaves the caller's list unchanged.
 */
namespace EVMETOR.ESHOP5.Application.DCM
{
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using EVMETOR.ESHOP5.Entity;
    using System.Collections.Generic;
    /// <summary>
    /// 统调单/统配单附加控制
    /// </summary>
    public class RptDirectDeliveryQueryItemBranchColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 查看权限形成的附加列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The two sale-total columns are 110 wide, unlike the others, and take orderIndex 21
            // and 22, after the amount and tax columns at 15 to 20.
            t_sys_grid_column_setting item0 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryQueryItemBranch", field = "mosale_total", title = "调出售价汇总金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            t_sys_grid_column_setting item5 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryQueryItemBranch", field = "misale_total", title = "调入售价汇总金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 22, operId = "" };
            // The transfer amounts and tax take orderIndex 15, 16, 18, 19 and 20, which leaves 17
            // free between the outbound and inbound groups.
            t_sys_grid_column_setting item10 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryQueryItemBranch", field = "mo_amt", title = "调出金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting item15 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryQueryItemBranch", field = "notax_mo_amt", title = "不含税调出金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            t_sys_grid_column_setting item20 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryQueryItemBranch", field = "mi_amt", title = "调入金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            t_sys_grid_column_setting item21 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryQueryItemBranch", field = "notax_mi_amt", title = "不含税调入金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            t_sys_grid_column_setting item24 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryQueryItemBranch", field = "tax_amt", title = "税额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            OperGrantService service = new OperGrantService();
            // Only 全部, 配送价 and 售价 affect the result here, so 进价 on its own adds nothing.
            List<PriceGrantType> types = service.GetPriceRights(operId);
            // 全部 adds every column, so the individual rights are not checked in that case.
            if (types.Contains(PriceGrantType.全部))
            {
                cols.Add(item0);
                cols.Add(item5);
                cols.Add(item10);
                cols.Add(item15);
                cols.Add(item20);
                cols.Add(item21);
                cols.Add(item24);
            }
            else
            {
                // 配送价 covers the transfer amounts, their tax-exclusive versions and the tax
                // column.
                if (types.Contains(PriceGrantType.配送价))
                {
                    cols.Add(item10);
                    cols.Add(item15);
                    cols.Add(item20);
                    cols.Add(item21);
                    cols.Add(item24);
                }
                // 售价 covers only the two sale-total columns. For example, an operator holding only
                // 售价 sees mosale_total and misale_total but no transfer amounts.
                if (types.Contains(PriceGrantType.售价))
                {
                    cols.Add(item0);
                    cols.Add(item5);
                }
            }
        }
    }
}
