using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_branch_info : BaseEntity
    {
        [Key]
        public string branch_no { get; set; }
        public string IsClose { get; set; }
        public string apply_branch_no { get; set; }
        public string branch_clsno { get; set; }
        public string branch_header { get; set; }
        public string branch_man { get; set; }
        public string branch_name { get; set; }
        public string branch_tel { get; set; }
        public string isSupVisible { get; set; }
        public string trade_type { get; set; }
        public string address { get; set; }
        public string isBranchPay { get; set; }
        public int? pi_limited { get; set; }
    }
}
