/*
 * Adds the sales amount, margin and share columns to the ABC sales summary grid according to the
 * operator's price rights. The constructor flag picks the share column's title. Base handling runs
 * first, then four column definitions are built, each copying the first column's flag, and they
 * are appended to the caller's list in place. Which columns appear depends on whether the operator
 * holds Common, SalePrice or CostPrice rights.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.PublicComponent;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;

    /// <summary>
    /// 类名：RptABCSaleSummaryGridColumnCtrl
    /// </summary>
    public class RptABCSaleSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Selects the ratio column title; "RptABCSaleSummaryProfit" switches it to margin share.
        /// </summary>
        private string gridFlag;
        /// <summary>
        /// Leaves gridFlag null, which keeps the amount-share title for the ratio column.
        /// </summary>
        public RptABCSaleSummaryGridColumnCtrl()
        {
        }

        public RptABCSaleSummaryGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }


        /// <summary>
        /// 根据权限控制显示列
        /// </summary>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs before the four columns are appended, so it never sees or filters
            // them.
            base.DealColumnsWithOperRights(operId, cols);

            // Only an exact, case-sensitive match on the profit flag changes this title; any other
            // flag keeps the amount-share wording.
            string psName = "金额占比";
            if (gridFlag == "RptABCSaleSummaryProfit")
            {
                psName = "毛利占比";
            }
            OperGrantService operGrantService = new OperGrantService();
            // cols[0] is read for the flag, so cols must not be empty or this throws.
            t_sys_grid_column_setting cTotalAmt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "销售金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            t_sys_grid_column_setting cTotalProfit = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "profit_amt",
                title = "销售毛利",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            // orderIndex values 5 to 8 stay fixed, so the columns have the same display position
            // even though the code paths below add them in different orders.
            t_sys_grid_column_setting cAmountRate = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "amt_rate",
                title = psName,
                width = 79,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            t_sys_grid_column_setting cAllAmtRate = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "all_amt_rate",
                title = "累计占比",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            // For example, an operator with SalePrice only gets sale_amt, amt_rate and
            // all_amt_rate. One with CostPrice only gets just profit_amt. One with none of the
            // three rights gets none of the four columns.
            List<PriceGrantType> priceRight = operGrantService.GetPriceRights(operId);
            // Common rights get all four columns and stop here.
            if (priceRight.Contains(PriceGrantType.Common))
            {
                // The caller's list is changed in place, and these additions are all the method
                // returns.
                cols.Add(cTotalAmt);
                cols.Add(cTotalProfit);
                cols.Add(cAmountRate);
                cols.Add(cAllAmtRate);
                return;
            }
            // CostPrice and SalePrice add to each other; holding both gives the same four columns
            // in a different order.
            if (priceRight.Contains(PriceGrantType.SalePrice))
            {
                // Both ratio columns are tied to SalePrice whatever title gridFlag chose, so on
                // the margin grid they still need SalePrice rather than CostPrice.
                cols.Add(cTotalAmt);
                cols.Add(cAmountRate);
                cols.Add(cAllAmtRate);
            }
            if (priceRight.Contains(PriceGrantType.CostPrice))
            {
                cols.Add(cTotalProfit);
            }
        }
    }
}
