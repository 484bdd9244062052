using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_vip_normal_cert : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string card_type { get; set; }
        [Key, Column(Order = 1)]
        public string send_type { get; set; }
        [Key, Column(Order = 2)]
        public string cert_code { get; set; }
        public decimal? send_num { get; set; }
    }
}
