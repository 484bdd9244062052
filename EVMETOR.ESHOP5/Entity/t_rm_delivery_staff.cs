using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_delivery_staff : BaseEntity
    {
        [Key]
        public string id { get; set; }
        public string branch_no { get; set; }
        public bool? is_use { get; set; }
        public string name { get; set; }
    }
}
