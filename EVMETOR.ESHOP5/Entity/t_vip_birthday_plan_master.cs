using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_vip_birthday_plan_master : BaseEntity
    {
        [Key]
        public string plan_no { get; set; }
        public int? approve_flag { get; set; }
        public DateTime begin_date { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public DayType day_type { get; set; }
        public decimal discount_value { get; set; }
        public DateTime end_date { get; set; }
        public decimal max_num { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string plan_memo { get; set; }
        public string plan_name { get; set; }
        public PlanType plan_type { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
        public string vip_type { get; set; }
        public string weeks { get; set; }
    }
}
