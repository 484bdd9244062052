using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_vip_ls_plan_master : BaseEntity
    {
        [Key]
        public string plan_no { get; set; }
        public string approve_flag { get; set; }
        public DateTime? begin_date { get; set; }
        public string branch_flag { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string plan_memo { get; set; }
        public string plan_name { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
        public int? usedcert_num { get; set; }
        public string vip_type { get; set; }
    }
}
