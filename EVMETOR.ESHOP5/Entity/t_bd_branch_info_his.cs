using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_branch_info_his")]
    public partial class t_bd_branch_info_his : BaseEntity
    {
        [Key]
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
}
