/*
 * Holds one row of a payment-type breakdown: the payment type name, the amount collected and a
 * count ratio, each bound to its grid column through ColumnAttr.
 */
using Foundation.Attr;
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 付款分类分析
    /// </summary>
    public class RptCashierBillPaysAnalysisDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 付款类型
        /// </summary>
        [ColumnAttr(DataIndex = "pay_name", DefaultColumn = true, DefaultSort = true, DisplayName = "付款类型", ClientColumnIndex = 0, Width = 150, ColumnKey = "pay_name", ColumnType = "specifyRow_Label")]
        public String pay_name { get; set; }

        /// <summary>
        /// Amount and ratio are nullable, so a null value from the result set stays null.
        /// </summary>
        [ColumnAttr(DataIndex = "real_amt", DefaultColumn = true, DisplayName = "收款金额", ClientColumnIndex = 0, Width = 150, ColumnKey = "real_amt", ColumnType = "specifyRow_Label")]
        public decimal? real_amt { get; set; }

        /// <summary>
        /// pay_rate is shown under the count-ratio heading beside the amount; all three columns
        /// share client index 0 and width 150.
        /// </summary>
        [ColumnAttr(DataIndex = "pay_rate", DefaultColumn = true, DisplayName = "次数比", ClientColumnIndex = 0, Width = 150, ColumnKey = "pay_rate", ColumnType = "specifyRow_Label")]
        public decimal? pay_rate { get; set; }
        
       
      
      
    }
}
