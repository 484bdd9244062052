/*
 * One result row of the card type-change search. Its property names match the columns that
 * VipBatchDowngradeAppService selects; consum_amt and now_acc_num are nullable even though that
 * query wraps both in ISNULL.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipBatchDowngradeDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string type_name { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public decimal? consum_amt { get; set; }
        public decimal? now_acc_num { get; set; }
    }

}
