using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_plus : BaseEntity
    {
        [Key]
        public string plus_no { get; set; }
        public string check_flag { get; set; }
        public string check_items { get; set; }
        public decimal? consume_rate { get; set; }
        public string demo_flag { get; set; }
        public string dpfm_type { get; set; }
        public decimal flow_id { get; set; }
        public decimal? limit_consume { get; set; }
        public string memo { get; set; }
        public string plus_name { get; set; }
        public decimal? return_rate { get; set; }
        public decimal sale_price { get; set; }
        public decimal? source_price { get; set; }
        public string spec_flag { get; set; }
        public string stop_flag { get; set; }
        public string upgrade_cardtype { get; set; }
        public int valid_days { get; set; }
        public string vip_type { get; set; }
    }
}
