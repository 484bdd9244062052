using Foundation.Attr;
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 机构定价
    /// </summary>
    public class RptBranchItemPriceDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 机构编码
        /// </summary>
        [ColumnAttr(DataIndex = "branch_no", DefaultColumn = true, DefaultSort = true , DisplayName = "机构编码", ClientColumnIndex = 0, Width = 100, ColumnKey = "branch_no", ColumnType = "specifyRow_Label")]
        public String branch_no { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        [ColumnAttr(DataIndex = "branch_name", DefaultColumn = true, DisplayName = "机构名称", ClientColumnIndex = 0, Width = 100, ColumnKey = "branch_name", ColumnType = "specifyRow_Label")]
        public String branch_name { get; set; }
        /// <summary>
        /// 机构价
        /// </summary>
        [ColumnAttr(DataIndex = "price", DefaultColumn = true, DisplayName = "机构价", ClientColumnIndex = 0, Width = 100, ColumnKey = "price", ColumnType = "specifyRow_Label")]
        public decimal? price { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        [ColumnAttr(DataIndex = "sale_price", DefaultColumn = true, DisplayName = "零售价", ClientColumnIndex = 0, Width = 100, ColumnKey = "sale_price", ColumnType = "specifyRow_Label")]
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 基准价
        /// </summary>
        [ColumnAttr(DataIndex = "base_price", DefaultColumn = true, DisplayName = "基准价", ClientColumnIndex = 0, Width = 100, ColumnKey = "base_price", ColumnType = "specifyRow_Label")]
        public decimal? base_price { get; set; }
    }
}
