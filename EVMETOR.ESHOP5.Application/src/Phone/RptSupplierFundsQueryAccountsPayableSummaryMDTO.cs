/*
 * Holds one supplier row of the accounts-payable balance report: supplier number and name with
 * nullable pb_sheet_amt and no_pay_amt amounts.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 供应商应付余额查询DTO
    /// </summary>
    public class RptSupplierFundsQueryAccountsPayableSummaryMDTO : BasePhoneReportDTO
    {
        public string supcust_no { get; set; }
        public string sup_name { get; set; }

        public decimal? pb_sheet_amt { get; set; }
        public decimal? no_pay_amt { get; set; }

    }
}
