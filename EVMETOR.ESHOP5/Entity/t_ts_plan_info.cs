using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_ts_plan_info : BaseEntity
    {
        [Key]
        public string ts_plan_no { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string ts_plan_exp { get; set; }
        public string ts_plan_name { get; set; }
        public decimal flow_id { get; set; }
    }
}
