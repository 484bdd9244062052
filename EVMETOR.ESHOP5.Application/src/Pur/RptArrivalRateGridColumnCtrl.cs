/*
 * Adds three amount columns to an arrival report grid: real_amt, order_amt and unreal_amt. It does
 * this only for operators who hold a purchase-price or retail-price right. The grid flag given to
 * the constructor sets the positions of the columns: 6, 10 and 12 for the per-sheet grid and for
 * any unknown flag, and 3, 7 and 9 for the supplier, category, brand, item and barcode grids. The
 * caller owns cols, and DealColumnsWithOperRights changes that list in place rather than returning
 * a new one.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;


namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购执行情况表-按价格权限显示的列
    /// </summary>
    public class RptArrivalRateGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// This stays null when the parameterless constructor is used. A null switch value falls to
        /// the default case, which gives positions 6, 10 and 12.
        /// </summary>
        private string gridFlag;//列表显示标记

        public RptArrivalRateGridColumnCtrl() { }

        public RptArrivalRateGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        #region 实现 IGridColumnCtrl 的函数
        /// <summary>
        /// 根据操作员权限进行 Column 的处理
        /// </summary>
        /// <param name="operId">操作员</param>
        /// <param name="cols">列集合</param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            
            var amtIndex = 6;
            var unRealAmtIndex = 10;
            var realAmtIndex = 12;
            switch (gridFlag)
            {
                case "RptArrivalRateSheet"://采购执行情况表-按进货单据 列设置
                    amtIndex = 6;
                    unRealAmtIndex = 10;
                    realAmtIndex = 12;
                    break;
                case "RptArrivalRateSupply"://采购执行情况表-按供应商 列设置
                    amtIndex = 3;
                    unRealAmtIndex = 7;
                    realAmtIndex = 9;
                    break;
                case "RptArrivalRateClass": //采购执行情况表-按商品类别列设置
                    amtIndex = 3;
                    unRealAmtIndex = 7;
                    realAmtIndex = 9;
                    break;
                case "RptArrivalRateBrand": //采购执行情况表-按品牌列设置
                    amtIndex = 3;
                    unRealAmtIndex = 7;
                    realAmtIndex = 9;
                    break;
                case "RptArrivalRateItem": //采购执行情况表-商品列设置
                    amtIndex = 3;
                    unRealAmtIndex = 7;
                    realAmtIndex = 9;
                    break;
                case "RptArrivalRateBarcode": //采购执行情况表-按商品料号列设置
                    amtIndex = 3;
                    unRealAmtIndex = 7;
                    realAmtIndex = 9;
                    break;
                   
                default:
                    amtIndex = 6;
                    unRealAmtIndex = 10;
                    realAmtIndex = 12;
                    break;

            };
            // RealAmtCol shows real_amt at amtIndex; for the category grid that is position 3.
            t_sys_grid_column_setting RealAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptArrivalRateSheet",
                field = "real_amt",
                title = "采购金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = amtIndex,
                operId = ""
            };
            // OrderAmtCol shows order_amt, titled 到货金额, at unRealAmtIndex.
            t_sys_grid_column_setting OrderAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptArrivalRateSheet",
                field = "order_amt",
                title = "到货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = unRealAmtIndex,
                operId = ""
            };
            // UnRealQtyCol shows unreal_amt, titled 未到货金额, at realAmtIndex.
            t_sys_grid_column_setting UnRealQtyCol = new t_sys_grid_column_setting()
            {
                flag = "RptArrivalRateSheet",
                field = "unreal_amt",
                title = "未到货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = realAmtIndex,
                operId = ""
            };
           
          // Rights are fetched on every call. An operator with neither price right gets no amount
          // columns, and cols is left as it was.
          OperGrantService priceRight = new OperGrantService();
            List<PriceGrantType> priceRights = priceRight.GetPriceRights(operId);
          // Both rights add the same three columns. An operator holding both gets them only once,
          // because the else branch is then skipped.
          if (priceRights.Contains(PriceGrantType.采购价))
            {
                cols.Add(RealAmtCol);
                cols.Add(OrderAmtCol);
                cols.Add(UnRealQtyCol);
            }
            else if (priceRights.Contains(PriceGrantType.零售价))
            {
                cols.Add(RealAmtCol);
                cols.Add(OrderAmtCol);
                cols.Add(UnRealQtyCol);
            }
           

        }
        #endregion
    }
}
