/*
 * Appends five transfer-amount and tax columns to the RptDirectDeliveryQueryBranch grid when the
 * operator's price rights include 全部 or 配送价. Both rights add the same set in the same order, so
 * either one gives the same result. Any other set of rights leaves the caller's list unchanged.
 * The definitions are created fresh on each call and never replace existing columns.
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
    public class RptDirectDeliveryQueryBranchColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 查看权限形成的附加列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // orderIndex values 7, 8, 10, 11 and 12 place these columns among the grid's existing
            // ones and leave 9 free for a column supplied elsewhere.
            t_sys_grid_column_setting item4 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryQueryBranch", field = "mo_amt", title = "调出金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting item5 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryQueryBranch", field = "notax_mo_amt", title = "不含税调出金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting item7 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryQueryBranch", field = "mi_amt", title = "调入金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting item8 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryQueryBranch", field = "notax_mi_amt", title = "不含税调入金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting item11 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryQueryBranch", field = "tax_amt", title = "税额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            OperGrantService service = new OperGrantService();
            // Only 全部 and 配送价 are checked here, so a right such as 进价 or 售价 on its own adds
            // nothing.
            List<PriceGrantType> types = service.GetPriceRights(operId);
            // If both rights are held, the first match wins, so the five columns are added only
            // once.
            if (types.Contains(PriceGrantType.全部))
            {
                cols.Add(item4);
                cols.Add(item5);
                cols.Add(item7);
                cols.Add(item8);
                cols.Add(item11);
            }
            else if (types.Contains(PriceGrantType.配送价))
            {
                // This is the same five columns as the branch above, so holding 配送价 alone shows
                // every amount and tax column.
                cols.Add(item4);
                cols.Add(item5);
                cols.Add(item7);
                cols.Add(item8);
                cols.Add(item11);
            }
        }
    }
}
