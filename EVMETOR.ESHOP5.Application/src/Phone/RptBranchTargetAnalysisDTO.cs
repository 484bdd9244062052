using Foundation.Attr;
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 门店目标达成
    /// </summary>
    public class RptBranchTargetAnalysisDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 机构名称
        /// </summary>
        [ColumnAttr(DataIndex = "branch_name", DefaultColumn = true, DefaultSort = true , DisplayName = "机构名称", ClientColumnIndex = 2, Width = 150, ColumnKey = "branch_name", ColumnType = "specifyRow_Label")]
        public String branch_name { get; set; }
        /// <summary>
        /// 目标金额
        /// </summary>
        [ColumnAttr(DataIndex = "target_amt", DefaultColumn = true, DisplayName = "目标金额", ClientColumnIndex = 2, Width = 150, ColumnKey = "target_amt", ColumnType = "specifyRow_Label")]
        public decimal? target_amt { get; set; }
        /// <summary>
        /// 达成金额
        /// </summary>
        [ColumnAttr(DataIndex = "sale_amt", DefaultColumn = true, DisplayName = "达成金额", ClientColumnIndex = 2, Width = 150, ColumnKey = "sale_amt", ColumnType = "specifyRow_Label")]
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 达成%
        /// </summary>
        [ColumnAttr(DataIndex = "target_per", DefaultColumn = true, DisplayName = "达成%", ClientColumnIndex = 2, Width = 100, ColumnKey = "target_per", ColumnType = "specifyRow_Label")]
        public string target_per { get; set; }
    }
}
