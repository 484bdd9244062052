using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_notdelivery_week : BaseEntity
    {
        [Key, Column(Order = 0)]
        public int plan_id { get; set; }
        [Key, Column(Order = 1)]
        public DayOfWeek notdelivery_week { get; set; }
    }
}
