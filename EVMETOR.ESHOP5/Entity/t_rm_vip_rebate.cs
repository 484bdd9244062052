using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_rebate : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string flow_no { get; set; }
        [Key, Column(Order = 1)]
        public string card_id { get; set; }
        [Key, Column(Order = 2)]
        public string oper_type { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public decimal? send_amt { get; set; }
        public int? send_cnt { get; set; }
        public DateTime? send_date { get; set; }
        public string send_flag { get; set; }
        public string voucher_no { get; set; }
    }
}
