/*
 * Extends the base grid column handling for JOGrid so that price columns appear only for operators
 * holding matching price rights. After the base pass, it builds three column definitions: unit
 * price, amount and retail price. The operator's price grants, read from OperGrantService, then
 * decide which of them are appended to cols.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 报损单列控制器
    /// </summary>
    public class JOGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 依据权限处理列.
        /// </summary>
        /// <param name="operId">操作员id.</param>
        /// <param name="cols">原始集合</param>
        public override void DealColumnsWithOperRights(
            string operId,
            List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so the price columns below are appended after whatever
            // the base step leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);

            // The unit price column is the only one marked editable. Its orderIndex of 10 places
            // it before the amount and retail price columns, which both use 11.
            var defaultPriceCol = new t_sys_grid_column_setting
            {
                flag = "JOGrid",
                field = "price",
                title = "单价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edInPriceNumber",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = string.Empty
            };
            var defaultSubAmtCol = new t_sys_grid_column_setting
            {
                flag = "JOGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edSubAmtNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = string.Empty
            };

            // Retail price reuses the amount column's editor and shares orderIndex 11 with it.
            var defaultSalePriceCol = new t_sys_grid_column_setting
            {
                flag = "JOGrid",
                field = "sale_price",
                title = "零售价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edSubAmtNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = string.Empty
            };

            OperGrantService operGrantService = new OperGrantService();
            List<PriceGrantType> priceGrantList = operGrantService.GetPriceRights(operId);//获取该操作员的权限集合

            // AllShow adds all three columns and returns at once. This skips the SalePriceShow
            // check below, so the retail price column is not added twice.
            if (priceGrantList.Contains(PriceGrantType.AllShow))//全显
            {
                cols.Add(defaultPriceCol);
                cols.Add(defaultSubAmtCol);
                cols.Add(defaultSalePriceCol);
                return;
            }
            else if (priceGrantList.Contains(PriceGrantType.PriceShow))//进价显示
            {
                // PriceShow without AllShow adds unit price and amount, then still falls through
                // to the retail price check.
                cols.Add(defaultPriceCol);
                cols.Add(defaultSubAmtCol);
            }
            if (priceGrantList.Contains(PriceGrantType.SalePriceShow))//售价显示
            {
                // SalePriceShow is checked on its own. An operator with PriceShow and
                // SalePriceShow gets all three columns, while one with neither grant gets none.
                cols.Add(defaultSalePriceCol);
            }
        }
    }
}
