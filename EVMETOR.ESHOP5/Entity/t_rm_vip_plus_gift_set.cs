using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_plus_gift_set : BaseEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public decimal? gift_acctime { get; set; }
        public decimal? gift_amttype { get; set; }
        public int? gift_date { get; set; }
        public string gift_no { get; set; }
        public decimal? gift_qty { get; set; }
        public string gift_type { get; set; }
        public string plan_type { get; set; }
        public string plus_no { get; set; }
    }
}
