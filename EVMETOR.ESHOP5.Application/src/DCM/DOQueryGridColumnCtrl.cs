/*
 * Appends price-related amount columns to a DOQueryGrid column list, depending on the operator's
 * price rights and the system setting do_query_sale_price. Two column settings are built up front,
 * and the caller's list gets zero, one or both of them. The Detail right and the OnlyCost right
 * each add the sheet_amt column. The Detail right and the OnlyPrice right each add the sale_amt
 * column, but only when the setting is on.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{   
    public class DOQueryGridColumnCtrl: IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Column added to the list only when the rights include Detail or OnlyCost.
            t_sys_grid_column_setting col = new t_sys_grid_column_setting()
            {
                flag = "DOQueryGrid",
                field = "sheet_amt",
                title = "单据金额",
                width =93,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = "",
            };

            // Column added only when the setting is on and the rights include Detail or OnlyPrice.
            // Unlike col, it is not printed (isPrint "0").
            t_sys_grid_column_setting sale_col = new t_sys_grid_column_setting()
            {
                flag = "APQueryGrid",
                field = "sale_amt",
                title = "零售金额",
                width = 93,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "0",
                styler = "",
                orderIndex = 11,
                operId = "",
            };

            ISysSettingService _syssetting = new SysSettingService();
            // Only the exact text "1" turns this on. The "0" default and any other stored value
            // leave sale_amt out.
            bool is_query_saleprice = _syssetting.GetSystemValByVarId(
                "do_query_sale_price", "0").Equals("1");

            OperGrantService rightService = new OperGrantService();
            List<PriceGrantType> priceLimit = rightService.GetPriceRights(operId);
            // Detail is checked first and ends the method. With Detail, OnlyCost and OnlyPrice are
            // never looked at.
            if (priceLimit.Contains(PriceGrantType.Detail))
            {
                cols.Add(col);

                if(is_query_saleprice)
                    cols.Add(sale_col);

                // Returning here keeps the OnlyPrice branch below from adding sale_col a second
                // time.
                return;
            }
            else if (priceLimit.Contains(PriceGrantType.OnlyCost))
            {
                cols.Add(col);
            }

            // This point is reached with OnlyCost or with neither right. For example, rights
            // {OnlyCost, OnlyPrice} with the setting "1" add both columns. Empty rights leave cols
            // unchanged.
            if (priceLimit.Contains(PriceGrantType.OnlyPrice))
            {
                if (is_query_saleprice)
                    cols.Add(sale_col);
            }
        }
    }
}
