using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_visit_master : BaseEntity
    {
        [Key]
        public string visit_subjectno { get; set; }
        public string visit_subject { get; set; }
    }
}
