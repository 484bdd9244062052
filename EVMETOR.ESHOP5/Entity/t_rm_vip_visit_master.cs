using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_vip_visit_master")]
    public partial class t_rm_vip_visit_master : BaseEntity
    {
        [Key]
        public string visit_subjectno { get; set; }
        public string visit_subject { get; set; }
    }
}
