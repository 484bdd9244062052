using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_vip_delivery_time")]
    public partial class t_rm_vip_delivery_time : BaseEntity
    {
        public DeliveryTime delivery_time { get; set; }
        public int? plan_id { get; set; }
    }
}
