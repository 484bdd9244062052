using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_tend_vip_info : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string card_id { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        public decimal? limit_qty { get; set; }
        public decimal? real_qty { get; set; }
    }
}
