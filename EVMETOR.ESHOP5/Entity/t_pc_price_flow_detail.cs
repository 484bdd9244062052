using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_pc_price_flow_detail : BaseBusinessDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public DateTime? begin_time { get; set; }
        public decimal? buy_qty { get; set; }
        public decimal? dec_rate { get; set; }
        public decimal? discount { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? end_time { get; set; }
        public string group_no { get; set; }
        public string item_no { get; set; }
        public decimal? limited_qty { get; set; }
        public string memo { get; set; }
        public decimal? new_base1 { get; set; }
        public decimal? new_base2 { get; set; }
        public decimal? new_base3 { get; set; }
        public decimal? new_base4 { get; set; }
        public decimal? new_base5 { get; set; }
        public decimal? new_base6 { get; set; }
        public decimal? new_base7 { get; set; }
        public decimal? new_base8 { get; set; }
        public decimal? new_price { get; set; }
        public decimal? new_price1 { get; set; }
        public decimal? new_price2 { get; set; }
        public decimal? new_price3 { get; set; }
        public decimal? new_price4 { get; set; }
        public decimal? new_price5 { get; set; }
        public decimal? new_vip1 { get; set; }
        public decimal? new_vip2 { get; set; }
        public decimal? new_vip3 { get; set; }
        public decimal? new_vip4 { get; set; }
        public decimal? new_vip5 { get; set; }
        public decimal? old_base1 { get; set; }
        public decimal? old_base2 { get; set; }
        public decimal? old_base3 { get; set; }
        public decimal? old_base4 { get; set; }
        public decimal? old_base5 { get; set; }
        public decimal? old_base6 { get; set; }
        public decimal? old_base7 { get; set; }
        public decimal? old_base8 { get; set; }
        public decimal? old_price { get; set; }
        public decimal? old_price1 { get; set; }
        public decimal? old_price2 { get; set; }
        public decimal? old_price3 { get; set; }
        public decimal? old_price4 { get; set; }
        public decimal? old_price5 { get; set; }
        public decimal? old_vip1 { get; set; }
        public decimal? old_vip2 { get; set; }
        public decimal? old_vip3 { get; set; }
        public decimal? old_vip4 { get; set; }
        public decimal? old_vip5 { get; set; }
        public string price_type { get; set; }
        public decimal? real_qty { get; set; }
        public int? row_id { get; set; }
        public string sheet_no { get; set; }
        public DateTime? start_date { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public string week { get; set; }
    }
}
