/*
 * Row type for the salesman and payment-way summary: one signed, converted total per pair, plus
 * the display names.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleManPayWaySumDTO : BaseReportDTO
    {
        public string sale_man { get; set; }
        public string pay_way { get; set; }
        public decimal? pay_amount { get; set; }
        public string pay_name { get; set; }
        public string sale_name { get; set; }
    }
}
