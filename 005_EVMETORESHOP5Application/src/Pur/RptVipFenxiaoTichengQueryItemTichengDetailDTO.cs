using System.ComponentModel.DataAnnotations;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Row of the per-item commission detail report. Properties bind by name to query columns.
    /// </summary>
    public class RptVipFenxiaoTichengQueryItemTichengDetailDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string card_type { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public string plan_no { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public string push_way { get; set; }
        public decimal? deduct_rate { get; set; }
        public decimal? deduct_amt { get; set; }
        /// <summary>
        /// The child card is read alongside the row's own card, and the up_father amounts are
        /// commission carried to referrers above it.
        /// </summary>
        public string child_card_id { get; set; }
        public string child_card_no { get; set; }
        public decimal? up_father1_deduct_amt { get; set; }
        public decimal? up_father2_deduct_amt { get; set; }
    }
}
