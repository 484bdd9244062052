/*
 * Row shape for the item commission report, holding branch, card, member and item identifiers as
 * strings, with quantities, amounts and rates as nullable decimals.
 */
using System.ComponentModel.DataAnnotations;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptVipFenxiaoTichengQueryItemTichengDTO : BaseReportDTO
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
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// Holds a per-row rate; the total row's deduct_rate is the ratio of the summed amounts
        /// built by the service's sum SQL, not a sum of these values.
        /// </summary>
        public decimal? deduct_rate { get; set; }
        public decimal? deduct_amt { get; set; }
        public decimal? up_father1_deduct_amt { get; set; }
        public decimal? up_father2_deduct_amt { get; set; }
    }
}
