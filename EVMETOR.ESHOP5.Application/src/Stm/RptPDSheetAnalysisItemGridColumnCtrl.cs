/*
 * Adds the amount columns of the item stock-count analysis grid, depending on the operator's price
 * rights. It first runs the base column processing. It then builds four amount columns that share
 * the flag of the first incoming column. AppOper rights get all four. Otherwise, AppSys adds the
 * purchase-price pair and Purchase adds the sale-price pair, and either or both may apply.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisItemGridColumnCtrl : BaseGridColumnCtrl
    {
        #region 其他
        /// <summary>
        /// cols is changed in place. It must hold at least one column after base processing,
        /// because every new column copies cols[0].flag.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base processing runs before the new columns exist, so they are not passed through
            // it.
            base.DealColumnsWithOperRights(operId, cols);

            // This service is used only to fetch the operator's price rights below.
            OperGrantService _operGrantService = new OperGrantService();
            //盈亏金额（进价）
            t_sys_grid_column_setting inAmt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "in_amt",
                title = "盈亏金额（进价）",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            //盈亏金额（售价）
            t_sys_grid_column_setting saleAmt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
               field = "sale_amt",
                title = "盈亏金额（售价）",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            //盘点金额（售价）
            t_sys_grid_column_setting salePrice= new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "salePrice",
                title = "盘点金额（售价）",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            //盘点金额（进价）
            t_sys_grid_column_setting inPrice = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "inPrice",
                title = "盘点金额（进价）",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",//1隐藏 0显示
                checkbox = "",//1显示复选框 0不显示复选框
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };   
          

     
            //金额权限过滤
            var priceGrants = _operGrantService.GetPriceRights(operId);
            // AppOper shows every amount column. The return stops the checks below from adding the
            // same columns a second time.
            if (priceGrants.Contains(PriceGrantType.AppOper))
            {
                cols.Add(inAmt);
                cols.Add(saleAmt);
                cols.Add(salePrice);
                cols.Add(inPrice);
                return;
            }
            // AppSys adds the two purchase-price columns, in_amt and inPrice.
            if (priceGrants.Contains(PriceGrantType.AppSys))
            {
                cols.Add(inAmt);             
                cols.Add(inPrice);
            }
            // This check is separate from the AppSys one. An operator holding both rights gets all
            // four columns, with no duplicates, because each pair is added only once.
            if (priceGrants.Contains(PriceGrantType.Purchase))
            {               
                cols.Add(saleAmt);         
                cols.Add(salePrice);
            }
        }
        #endregion
    }
}
