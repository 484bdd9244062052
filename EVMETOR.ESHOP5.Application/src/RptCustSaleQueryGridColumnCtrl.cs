/*
 * Adds cost_amt and avg_amt columns to customer sales query grids after the base class has set up
 * its columns. The grid flag from the constructor picks their positions, and the operator's price
 * rights decide whether they are included. The cols list is modified in place.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application
{
    public class RptCustSaleQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        private string gridFlag;

        public RptCustSaleQueryGridColumnCtrl()
        {

        }

        public RptCustSaleQueryGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs before the additions so that the base column handling for operId comes first
            // and the two columns are appended to its result.
            base.DealColumnsWithOperRights(operId, cols);
            // The defaults 12 and 13 apply when gridFlag matches none of the cases, including a
            // null flag from the parameterless constructor. In every case avg_amt sits one
            // position after cost_amt; for example, RptCustSaleQueryDetail puts them at 19 and 20.
            int costIndex = 12;
            int avgIndex = 13;

            switch (gridFlag)
            {
                case "RptCustSaleQueryCusSummary":
                    //客户销售汇总
                    costIndex = 12;
                    avgIndex = 13;
                    break;
                case "RptCustSaleQueryCusItem":
                    //客户物料明细
                    costIndex = 18;
                    avgIndex = 19;
                    break;
                case "RptCustSaleQueryCusOper":
                    //客户营业员明细
                    costIndex = 12;
                    avgIndex = 13;
                    break;
                case "RptCustSaleQueryAreaSummary":
                    //客户地区分布汇总
                    costIndex = 12;
                    avgIndex = 13;
                    break;
                case "RptCustSaleQueryCusCls":
                    //客户物料分类
                    costIndex = 14;
                    avgIndex = 15;
                    break;
                case "RptCustSaleQueryCusBrand":
                    //客户品牌分布
                    costIndex = 14;
                    avgIndex = 15;
                    break;
                case "RptCustSaleQueryDetail":
                    //客户销售汇总明细
                    costIndex = 19;
                    avgIndex = 20;
                    break;
            }

            var grantService = new OperGrantService();
            // Rights are fetched on each call for operId, and an empty list adds neither column.
            var listOperRight = grantService.GetPriceRights(operId);
            var costAmt = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "cost_amt",
                title = "成本金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = costIndex,
                operId = ""
            };
            // Unlike cost_amt, this column is marked sortable "0".
            var avgAmt = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "avg_amt",
                title = "毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = avgIndex,
                operId = ""
            };
            //高级权限
            if (listOperRight.Contains(PriceGrantType.All))
            {
                cols.Add(costAmt);
                cols.Add(avgAmt);
            }
            //中级权限
            else
            {
                // Without All, cost_amt needs NatSellPriceProfitRights, and avg_amt needs that
                // right plus SellPriceProfitRight. An operator holding only SellPriceProfitRight
                // gets neither column, and one holding only NatSellPriceProfitRights gets cost_amt
                // alone.
                if (listOperRight.Contains(PriceGrantType.NatSellPriceProfitRights))
                {
                    cols.Add(costAmt);
                }
                if (listOperRight.Contains(PriceGrantType.NatSellPriceProfitRights) && listOperRight.Contains(PriceGrantType.SellPriceProfitRight))
                {
                    cols.Add(avgAmt);
                }
            }
        }
    }
}
