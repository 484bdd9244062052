/*
 * Row shape for the item price lookup, bound by column name. The price fields are nullable, so SQL
 * NULL maps without error.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class MRptItemQueryDTO : BasePhoneReportDTO
    {
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
        public string item_subno { get; set; }
        public decimal? price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? vip_price { get; set; }
    }
}
