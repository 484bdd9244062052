/*
 * Plain data holder for one salesperson and branch row of plan figures, with no logic of its own.
 * Most figures come in groups of three: a base name, then the same name with an _n suffix and with
 * an _o suffix. Every figure is a nullable decimal, so a missing value stays null instead of
 * turning into 0.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public class SaleManPlanDetailDTO : BaseEntityDTO
    {
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// Nullable even for counts, so totals over these need null handling, for example with ??
        /// 0.
        /// </summary>
        public decimal? vip_qty { get; set; }
        public decimal? vip_qty_n { get; set; }
        public decimal? vip_qty_o { get; set; }
        public decimal? yf_qty { get; set; }
        public decimal? yf_qty_n { get; set; }
        public decimal? yf_qty_o { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_qty_n { get; set; }
        public decimal? sale_qty_o { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? sale_amt_n { get; set; }
        public decimal? sale_amt_o { get; set; }
        public decimal? allsale_qty { get; set; }
        public decimal? allsale_qty_n { get; set; }
        public decimal? allsale_qty_o { get; set; }
        public decimal? allsale_amt { get; set; }
        public decimal? allsale_amt_n { get; set; }
        public decimal? allsale_amt_o { get; set; }
        public decimal? ret_qty { get; set; }
        public decimal? ret_qty_n { get; set; }
        public decimal? ret_qty_o { get; set; }
        /// <summary>
        /// The average price is stored as given and is not derived here from the amount and
        /// quantity fields.
        /// </summary>
        public decimal? avg_price { get; set; }
        public decimal? avg_price_n { get; set; }
        public decimal? avg_price_o { get; set; }
        public string memo { get; set; }
       
    }
}
