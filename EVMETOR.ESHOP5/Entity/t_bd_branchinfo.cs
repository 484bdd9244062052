using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_branchinfo : BaseEntity
    {
        [Key]
        public string branch_no { get; set; }
        public string full_name { get; set; }
    }
}
