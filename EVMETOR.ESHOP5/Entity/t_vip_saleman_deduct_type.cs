using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_vip_saleman_deduct_type : BaseEntity
    {
        [Key]
        public string deduct_no { get; set; }
        public string deduct_name { get; set; }
    }
}
