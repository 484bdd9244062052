using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_vip_notdelivery_week")]
    public partial class t_rm_vip_notdelivery_week : BaseEntity
    {
        public DayOfWeek notdelivery_week { get; set; }
        public int? plan_id { get; set; }
    }
}
