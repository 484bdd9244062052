/*
 * Row shape for the VIP sale rank report: a code_name label with nullable sale_qty, sale_money and
 * sale_per decimals.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    #region using


    using EVMETOR.ESHOP5.Application.Core;
    #endregion using
    public class RptVipSaleRankAnalysisDTO : BasePhoneReportDTO
    {
        public string code_name { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_per { get; set; }

    }
}
