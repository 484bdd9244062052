using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_vip_certbags_set_detail : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string certbags_id { get; set; }
        [Key, Column(Order = 1)]
        public string cert_code { get; set; }
        public decimal? cert_num { get; set; }
    }
}
