using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_plan_rule : BaseEntity
    {
        [Key]
        public string rule_no { get; set; }
        public string rule_describe { get; set; }
        public string range_flag { get; set; }
    }
}
