/*
 * Holds one row of a branch sales report: branch name, sales quantity, sales amount and a ratio,
 * each bound to a grid column whose DataIndex and ColumnKey repeat the property name.
 */
using Foundation.Attr;
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 门店会员销售
    /// </summary>
    public class RptBranchVipSaleOrdersDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 机构名称
        /// </summary>
        [ColumnAttr(DataIndex = "branch_name", DefaultColumn = true, DefaultSort = true, DisplayName = "机构名称", ClientColumnIndex = 0, Width = 400, ColumnKey = "branch_name", ColumnType = "specifyRow_Label")]
        public String branch_name { get; set; }

        /// <summary>
        /// The numeric columns are nullable, so a null result value is carried as null rather than
        /// zero.
        /// </summary>
        [ColumnAttr(DataIndex = "sale_qty", DefaultColumn = true, DisplayName = "销售数量", ClientColumnIndex = 0, Width = 200, ColumnKey = "sale_qty", ColumnType = "specifyRow_Label")]
        public decimal? sale_qty { get; set; }

        [ColumnAttr(DataIndex = "sale_amt", DefaultColumn = true, DisplayName = "销售金额", ClientColumnIndex = 0, Width = 200, ColumnKey = "sale_amt", ColumnType = "specifyRow_Label")]
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// The ratio arrives ready from the result set; this class performs no arithmetic on it.
        /// </summary>
        [ColumnAttr(DataIndex = "sale_per", DefaultColumn = true, DisplayName = "比例", ClientColumnIndex = 0, Width = 100, ColumnKey = "sale_per", ColumnType = "specifyRow_Label")]
        public decimal? sale_per { get; set; }
        
      
      
    }
}
