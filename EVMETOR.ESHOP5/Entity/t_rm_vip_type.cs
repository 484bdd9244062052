using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_type : BaseEntity
    {
        [Key]
        public string type_id { get; set; }
        public string branch_clsno { get; set; }
        public string type_name { get; set; }
        public string memo { get; set; }
    }
}
