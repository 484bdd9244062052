using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_branchinfo")]
    public partial class t_bd_branchinfo : BaseEntity
    {
        [Key]
        public string branch_no { get; set; }
        public string full_name { get; set; }
    }
}
