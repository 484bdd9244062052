/*
 * Completes the column list for the brand stocktake analysis grid by running the base column
 * handling first, then appending up to four amount columns according to the operator's price
 * rights. The cost-price columns are check_amt and balance_amt; the sale-price columns are
 * check_sale_amt and balance_sale_amt. Which of them are appended depends only on the
 * PriceGrantType values returned for operId.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisBrandGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// The base call runs first, and the columns added afterwards are appended to whatever list
        /// it leaves.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //授权价格显示的列
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService ogSrv = new OperGrantService();

            //由于  base.DealColumnsWithOperRights(operId, cols);  这段不能影响到Excel导出（暂时没有），所以以下代码保留
            t_sys_grid_column_setting check_amt = new t_sys_grid_column_setting
            {
                flag = "RptPDSheetAnalysisBrand",
                field = "check_amt",
                title = "盘点金额(成本价)",
                width = 150,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };


            // Each column has its own orderIndex (5, 7, 11 and 12) and the amount formatter. The
            // four objects are only created here and reach cols solely through the rights checks
            // below.
            t_sys_grid_column_setting check_sale_amt = new t_sys_grid_column_setting
            {
                flag = "RptPDSheetAnalysisBrand",
                field = "check_sale_amt",
                title = "盘点金额(售价)",
                width = 130,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            t_sys_grid_column_setting balance_amt = new t_sys_grid_column_setting
            {
                flag = "RptPDSheetAnalysisBrand",
                field = "balance_amt",
                title = "盈亏金额(成本价)",
                width = 150,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            t_sys_grid_column_setting balance_sale_amt = new t_sys_grid_column_setting
            {
                flag = "RptPDSheetAnalysisBrand",
                field = "balance_sale_amt",
                title = "盈亏金额(售价)",
                width = 130,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };

            // The rights list is read once and then tested for Price, CostPrice and SalePrice in
            // that order.
            List<PriceGrantType> priceGrantTypes = ogSrv.GetPriceRights(operId);
            // Price grants every column: all four are added and the method returns, so the cost
            // and sale checks below are skipped.
            if (priceGrantTypes.Contains(PriceGrantType.Price))
            {
                cols.Add(check_amt);
                cols.Add(check_sale_amt); 

                cols.Add(balance_amt);
                cols.Add(balance_sale_amt);
                return;
            }
            else if (priceGrantTypes.Contains(PriceGrantType.CostPrice))
            {
                // This branch is reached only without Price, and then CostPrice adds the two
                // cost-price columns.
                cols.Add(check_amt);
                cols.Add(balance_amt);
            }
            // This check is independent of CostPrice, so holding both CostPrice and SalePrice adds
            // all four columns. With none of the three rights, no amount column is added.
            if (priceGrantTypes.Contains(PriceGrantType.SalePrice))
            {
                cols.Add(check_sale_amt);
                cols.Add(balance_sale_amt);
            }

           
        }
    }
}
