/*
 * Row type for the payment-record detail report, with one property per output column of that
 * query. pay_amount arrives already signed and converted by coin_rate, and sell_way arrives as a
 * text label rather than a code.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleManPayWayDetailDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string flow_no { get; set; }
        public decimal? sale_amount { get; set; }
        public string pay_way { get; set; }
        public string sale_man { get; set; }
        public string oper_id { get; set; }
        public string branch_name { get; set; }
        public string pay_name { get; set; }
        public string sale_name { get; set; }
        public string sell_way { get; set; }
        public decimal? pay_amount { get; set; }
    }
}
