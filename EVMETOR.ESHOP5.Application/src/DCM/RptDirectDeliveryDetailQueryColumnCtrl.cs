/*
 * Appends price-dependent columns to the RptDirectDeliveryDetailQuery grid according to the
 * operator's price rights. Column definitions are created fresh on each call and added to the list
 * the caller passes in. Holding 全部 adds all five. Otherwise each right adds its own subset
 * independently, so rights combine. Existing columns are never removed, and an operator with no
 * matching right leaves the list unchanged.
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
    public class RptDirectDeliveryDetailQueryColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 查看权限形成的附加列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // orderIndex 19 to 25 sets where each column sits among the grid's other columns. New
            // instances are built on every call, so a change to an added column does not carry
            // into later calls.
            t_sys_grid_column_setting item0 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryDetailQuery", field = "do_amt", title = "调出金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            t_sys_grid_column_setting item6 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryDetailQuery", field = "di_amt", title = "调入金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 22, operId = "" };
            t_sys_grid_column_setting item8 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryDetailQuery", field = "valid_price", title = "实价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 23, operId = "" };
            t_sys_grid_column_setting item13 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryDetailQuery", field = "sale_price", title = "售价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 24, operId = "" };
            t_sys_grid_column_setting item17 = new t_sys_grid_column_setting { flag = "RptDirectDeliveryDetailQuery", field = "saleTotal", title = "售价汇总", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 25, operId = "" };
            OperGrantService service = new OperGrantService();
            // These rights decide which of the five definitions are added; any definition not
            // added is simply absent from the grid.
            List<PriceGrantType> types = service.GetPriceRights(operId);
            // 全部 adds every column, so the individual rights are not checked in that case.
            if (types.Contains(PriceGrantType.全部))
            {
                cols.Add(item0);
                cols.Add(item6);
                cols.Add(item8);
                cols.Add(item13);
                cols.Add(item17);
            }
            else
            {
                // The three checks are independent. For example, holding 进价 and 售价 adds
                // valid_price, sale_price and saleTotal, but not the two transfer amounts.
                if (types.Contains(PriceGrantType.进价))
                {
                    cols.Add(item8);
                }
                // 配送价 covers both transfer amounts, do_amt and di_amt.
                if (types.Contains(PriceGrantType.配送价))
                {
                    cols.Add(item0);
                    cols.Add(item6);
                }
                // 售价 adds the sale price together with its summed total.
                if (types.Contains(PriceGrantType.售价))
                {
                    cols.Add(item13);
                    cols.Add(item17);
                }
            }
        }
    }
}
