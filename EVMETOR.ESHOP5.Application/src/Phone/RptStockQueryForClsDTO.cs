/*
 * Holds one row of the stock-by-item-class report: the class name, stock quantity and stock
 * amount, with quantity and amount as nullable decimals.
 */
using System;
namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptStockQueryForClsDTO : EVMETOR.ESHOP5.Application.Core.BasePhoneReportDTO
    {
        /// <summary>
        /// 商品类型名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public Nullable<decimal> stock_qty { get; set; }

        /// <summary>
        /// 库存金额
        /// </summary>
        public Nullable<decimal> stock_amt { get; set; }
    }
}
