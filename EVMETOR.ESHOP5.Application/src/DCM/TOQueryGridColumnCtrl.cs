/*
 * Adds the TOQueryGrid sheet_amt column to the caller's list when the operator's price rights
 * include Detail or OnlyCost. Unlike the DOQueryGrid version, no sale-amount column or system
 * setting is involved.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
namespace EVMETOR.ESHOP5.Application.DCM
{   
    public class TOQueryGridColumnCtrl: IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Single column, printed and sortable, added at most once per call.
            t_sys_grid_column_setting col = new t_sys_grid_column_setting()
            {
                flag = "TOQueryGrid",
                field = "sheet_amt",
                title = "单据金额",
                width = 93,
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

            OperGrantService rightService = new OperGrantService();
            List<PriceGrantType> priceLimit = rightService.GetPriceRights(operId);
            // Detail and OnlyCost lead to the same result. With only OnlyPrice or no rights at
            // all, cols is left unchanged.
            if (priceLimit.Contains(PriceGrantType.Detail))
            {
                cols.Add(col);
            }
            else if (priceLimit.Contains(PriceGrantType.OnlyCost))
            {
                cols.Add(col);
            }
        }
    }
}
