using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_plan_rule")]
    public partial class t_rm_plan_rule : BaseEntity
    {
        [Key]
        public string rule_no { get; set; }
        public string rule_describe { get; set; }
        public string range_flag { get; set; }
    }
}
