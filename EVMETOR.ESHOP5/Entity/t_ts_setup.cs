using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_ts_setup : BaseEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? begin_time { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? end_time { get; set; }
        public string memo { get; set; }
        public string oper_id { get; set; }
        public string ts_exp { get; set; }
        public string ts_plan_no { get; set; }
    }
}
