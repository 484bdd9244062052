using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_vip_saleman_plan : BaseEntity
    {
        [Key]
        public string sale_id { get; set; }
        public decimal? allsale_amt { get; set; }
        public decimal? allsale_amt_n { get; set; }
        public decimal? allsale_amt_o { get; set; }
        public decimal? allsale_qty { get; set; }
        public decimal? allsale_qty_n { get; set; }
        public decimal? allsale_qty_o { get; set; }
        public decimal? avg_price { get; set; }
        public decimal? avg_price_n { get; set; }
        public decimal? avg_price_o { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public decimal? ret_qty { get; set; }
        public decimal? ret_qty_n { get; set; }
        public decimal? ret_qty_o { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? sale_amt_n { get; set; }
        public decimal? sale_amt_o { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_qty_n { get; set; }
        public decimal? sale_qty_o { get; set; }
        public decimal? vip_qty { get; set; }
        public decimal? vip_qty_n { get; set; }
        public decimal? vip_qty_o { get; set; }
        public decimal? yf_qty { get; set; }
        public decimal? yf_qty_n { get; set; }
        public decimal? yf_qty_o { get; set; }
    }
}
