/*
 * Holds one supplier row of the prepaid-summary report: supplier number and name plus nullable
 * sheet_amt_native and other_amt amounts.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 供应商预付款汇总列表查询DTO
    /// </summary>
    public class RptSupplierFundsQueryPrepaidAccountsSummaryMDTO : BasePhoneReportDTO
    {
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public decimal? sheet_amt_native { get; set; }
        public decimal? other_amt { get; set; }
    }
}
