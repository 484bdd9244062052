using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_branch_info_his : BaseEntity
    {
        [Key]
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
}
