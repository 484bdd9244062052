using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_branch_area : BaseEntity
    {
        [Key]
        public string branch_clsno { get; set; }
        public string branch_cls_parent { get; set; }
        public string branch_clsname { get; set; }
    }
}
