using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_vip_normal_cert")]
    public partial class t_vip_normal_cert : BaseEntity
    {
        public string card_type { get; set; }
        public string cert_code { get; set; }
        public decimal? send_num { get; set; }
        public string send_type { get; set; }
    }
}
