using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_storedinfo : BaseEntity
    {
        [Key]
        public string server_no { get; set; }
        public string branch_no { get; set; }
        public string server_name { get; set; }
    }
}
