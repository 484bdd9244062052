/*
 * Adjusts the grid columns of the RT detail report by the operator's rights. After the base class
 * processes the column list, it appends three amount columns only when the operator's price rights
 * include LookAll or Statistics. The new columns copy the flag of the first existing column and
 * are placed through their orderIndex values.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptPurRTQueryDetailGridColumnCtrl : BaseGridColumnCtrl
    {

        /// <summary>
        /// Mutates cols in place; the caller's list receives the added columns.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base adjustment runs first, so the amount columns are added after whatever it
            // keeps or removes.
            base.DealColumnsWithOperRights(operId, cols);
            // Reads cols[0] to copy its flag, so the list must still hold at least one column
            // after the base call, or an ArgumentOutOfRangeException follows.
            t_sys_grid_column_setting sub_amt_col = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "sub_amt",
                title = "退货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            // orderIndex 10, 12 and 14 place the requested, returned and remaining amounts at
            // spaced positions among the other columns.
            t_sys_grid_column_setting sub_amt2_col = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "sub_amt2",
                title = "已退金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            t_sys_grid_column_setting remain_amt_col = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "remain_amt",
                title = "未退金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };

            // Price rights are looked up per call for the given operator.
            OperGrantService operGrantService = new OperGrantService();
            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);
            // LookAll and Statistics each add the same three columns; any other set of rights
            // leaves all amount columns out of the grid.
            if (priceRights.Contains(PriceGrantType.LookAll))
            {
                cols.Add(sub_amt_col);
                cols.Add(sub_amt2_col);
                cols.Add(remain_amt_col);
            }
            else if (priceRights.Contains(PriceGrantType.Statistics))
            {
                cols.Add(sub_amt_col);
                cols.Add(sub_amt2_col);
                cols.Add(remain_amt_col);
            }
        }


    }
}
