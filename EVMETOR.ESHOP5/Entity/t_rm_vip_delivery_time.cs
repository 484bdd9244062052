using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_delivery_time : BaseEntity
    {
        [Key, Column(Order = 0)]
        public int plan_id { get; set; }
        [Key, Column(Order = 1)]
        public DeliveryTime delivery_time { get; set; }
    }
}
