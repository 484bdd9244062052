/*
 * Adapts the cost-price-change report grid to the current operator. It first runs the base column
 * processing. It then appends up to six attribute columns, which depend on the report service's
 * ProCode1 to ProCode6 settings. Last, it appends the old price, new price and difference columns,
 * which depend on the operator's price rights. Every added column carries a fixed orderIndex from
 * 8 to 16, whatever order it is appended in.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;


namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Each column built here uses the flag "RptCostPriceChangeQuery" to tie it to this report's
    /// grid settings.
    /// </summary>
    public class RptCostPriceChangeQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        #region 其他
        /// <summary>
        /// cols is changed in place, and new columns are appended to its end. Nothing is removed
        /// here.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base processing runs first and sees only the incoming columns. The columns added
            // below are not passed through it.
            base.DealColumnsWithOperRights(operId, cols);

            // This service instance is used only to read the operator's price rights further down.
            OperGrantService _operGrantService = new OperGrantService();

            //原价格列
            t_sys_grid_column_setting oldPrice = new t_sys_grid_column_setting
            {
                flag = "RptCostPriceChangeQuery",//枚举RptCostPriceChangeQueryGridColumnCtrl类名
                field = "old_price",
                title = "原成本价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            //新价格列
            t_sys_grid_column_setting newPrice = new t_sys_grid_column_setting
            {
                flag = "RptCostPriceChangeQuery",//枚举RptCostPriceChangeQueryGridColumnCtrl类名
                field = "new_price",
                title = "新成本价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            //调价差额
            t_sys_grid_column_setting diffPrice = new t_sys_grid_column_setting
            {
                flag = "RptCostPriceChangeQuery",//枚举RptCostPriceChangeQueryGridColumnCtrl类名
                field = "diff_price",
                title = "调价差额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            // A report service is created only to read its ProCode1 to ProCode6 settings.
            var service = new RptCostPriceChangeQueryAppService();
            // Each setting enables its column when the text contains both "1" and "/". The column
            // title is then taken from the text after the first "/". Any "1" anywhere counts,
            // including one after the slash.
            string proCode1 = service.ProCode1;
            string proCode2 = service.ProCode2;
            string proCode3 = service.ProCode3;
            string proCode4 = service.ProCode4;
            string proCode5 = service.ProCode5;
            string proCode6 = service.ProCode6;
            //对象属性1
            t_sys_grid_column_setting pro_code1 = new t_sys_grid_column_setting
            {
                flag = "RptCostPriceChangeQuery",//枚举RptCostPriceChangeQueryGridColumnCtrl类名
                field = "pro_code1",
                title = "属性1",
                width = 86,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            //对象属性2
            t_sys_grid_column_setting pro_code2 = new t_sys_grid_column_setting
            {
                flag = "RptCostPriceChangeQuery",//枚举RptCostPriceChangeQueryGridColumnCtrl类名
                field = "pro_code2",
                title = "属性2",
                width = 79,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            //对象属性3
            t_sys_grid_column_setting pro_code3 = new t_sys_grid_column_setting
            {
                flag = "RptCostPriceChangeQuery",//枚举RptCostPriceChangeQueryGridColumnCtrl类名
                field = "pro_code3",
                title = "属性3",
                width = 86,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            //对象属性4
            t_sys_grid_column_setting pro_code4 = new t_sys_grid_column_setting
            {
                flag = "RptCostPriceChangeQuery",//枚举RptCostPriceChangeQueryGridColumnCtrl类名
                field = "pro_code4",
                title = "属性4",
                width = 79,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };
            //对象属性5
            t_sys_grid_column_setting pro_code5 = new t_sys_grid_column_setting
            {
                flag = "RptCostPriceChangeQuery",//枚举RptCostPriceChangeQueryGridColumnCtrl类名
                field = "pro_code5",
                title = "属性5",
                width = 86,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            //对象属性6
            t_sys_grid_column_setting pro_code6 = new t_sys_grid_column_setting
            {
                flag = "RptCostPriceChangeQuery",//枚举RptCostPriceChangeQueryGridColumnCtrl类名
                field = "pro_code6",
                title = "属性6",
                width = 79,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            // Example: "1/Colour" passes both checks, so the column is added with the title
            // "Colour". A value without "/" leaves the column out.
            if (proCode1.Contains("1") && proCode1.Contains("/"))
            {
                var index = proCode1.IndexOf("/");
                // The substring starts after the first slash and runs to the end. With "1/Colour",
                // index is 1, so the start is 2 and the length is 8-1-1 = 6, giving "Colour". A
                // trailing slash gives an empty title.
                string title = proCode1.Substring(index + 1, proCode1.Length - index - 1);
                pro_code1.title = title;
                cols.Add(pro_code1);
            }
            // The same rule is applied to each attribute on its own, so attribute 3 can appear
            // while attribute 2 does not.
            if (proCode2.Contains("1") && proCode2.Contains("/"))
            {
                var index = proCode2.IndexOf("/");
                string title = proCode2.Substring(index + 1, proCode2.Length - index - 1);
                pro_code2.title = title;
                cols.Add(pro_code2);
            }
            if (proCode3.Contains("1") && proCode3.Contains("/"))
            {
                var index = proCode3.IndexOf("/");
                string title = proCode3.Substring(index + 1, proCode3.Length - index - 1);
                pro_code3.title = title;
                cols.Add(pro_code3);
            }
            if (proCode4.Contains("1") && proCode4.Contains("/"))
            {
                var index = proCode4.IndexOf("/");
                string title = proCode4.Substring(index + 1, proCode4.Length - index - 1);
                pro_code4.title = title;
                cols.Add(pro_code4);
            }
            if (proCode5.Contains("1") && proCode5.Contains("/"))
            {
                var index = proCode5.IndexOf("/");
                string title = proCode5.Substring(index + 1, proCode5.Length - index - 1);
                pro_code5.title = title;
                cols.Add(pro_code5);
            }
            if (proCode6.Contains("1") && proCode6.Contains("/"))
            {
                var index = proCode6.IndexOf("/");
                string title = proCode6.Substring(index + 1, proCode6.Length - index - 1);
                pro_code6.title = title;
                cols.Add(pro_code6);
            }


            //调价权限过滤
            var priceGrants = _operGrantService.GetPriceRights(operId);
            // Operators with AppOper or CostPrice rights get the same three price columns. The
            // else-if makes sure they are added only once. Any other set of rights leaves all
            // three price columns out.
            if (priceGrants.Contains(PriceGrantType.AppOper))
            {
                cols.Add(oldPrice);
                cols.Add(newPrice);
                cols.Add(diffPrice);
            }
            else if (priceGrants.Contains(PriceGrantType.CostPrice))
            {
                cols.Add(oldPrice);
                cols.Add(newPrice);
                cols.Add(diffPrice);
            }
        }
        #endregion
    }
}
