/*
 * Adds customer-traffic and conversion-rate columns to the "RptTimeSale" grid when the system
 * value KLKLConversion is "1". Operator rights are not consulted.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptTimeSaleColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The traffic count sits at orderIndex 10 with qty formatting, and the conversion rate
            // at 11 with percent formatting. Both columns are left-aligned with centred headers.
            var col_passenger_num = new t_sys_grid_column_setting()
            {
                flag = "RptTimeSale",
                field = "passenger_num",
                title = "客流量",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            var col_conversion =new t_sys_grid_column_setting()
            {
                flag = "RptTimeSale",
                field = "conversion",
                title = "转化率",
                width =80,
                align = "left",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            // Both columns are added together or not at all, with no check for fields already in
            // cols.
            if (CommonBLL.GetSystemValue("KLKLConversion") == "1")
            {
                cols.Add(col_passenger_num);
                cols.Add(col_conversion);
            }
        }
    }
}
