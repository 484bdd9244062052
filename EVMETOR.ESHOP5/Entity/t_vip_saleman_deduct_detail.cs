using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_vip_saleman_deduct_detail : BaseEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string deduct_no { get; set; }
        public decimal? deduct_rate { get; set; }
        public decimal? end_goal { get; set; }
        public string sale_id { get; set; }
        public decimal? start_goal { get; set; }
    }
}
