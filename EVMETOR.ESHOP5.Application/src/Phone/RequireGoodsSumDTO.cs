/*
 * Holds one row of the item demand summary, binding four of the query's output columns to grid
 * columns through ColumnAttr; other columns the query returns, such as unit_no and item_size, have
 * no property here.
 */
using System;
using Foundation.Attr;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RequireGoodsSumDTO : BasePhoneReportDTO
    {
        [ColumnAttr(DataIndex = "item_no", DefaultColumn = true, DefaultSort=true, DisplayName="商品编码", ClientColumnIndex = 0, Width = 150, ColumnKey = "item_no", ColumnType = "specifyRow_Label")]
        public String item_no{ get; set; }

        [ColumnAttr(DataIndex = "item_name", DefaultColumn = true, DisplayName = "商品名称", ClientColumnIndex = 2, Width = 200, ColumnKey = "item_name", ColumnType = "specifyRow_Label")]
        public String item_name { get; set; }

        /// <summary>
        /// Total quantity for the item, summed over every branch and both order sources.
        /// </summary>
        [ColumnAttr(DataIndex = "real_qty", DefaultColumn = true, DisplayName = "需求数量", ClientColumnIndex = 0, Width = 100, ColumnKey = "real_qty", ColumnType = "specifyRow_Decimal")]
        public Decimal real_qty { get; set; }

        /// <summary>
        /// Sum of quantity times valid_price over the same rows.
        /// </summary>
        [ColumnAttr(DataIndex = "real_amt", DefaultColumn = true, DisplayName = "需求金额", ClientColumnIndex = 0, Width = 100, ColumnKey = "real_amt", ColumnType = "specifyRow_Decimal")]
        public Decimal real_amt { get; set; }
        
    }
}
