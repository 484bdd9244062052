using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_reserve_milk_plan : BaseEntity
    {
        [Key]
        public int id { get; set; }
        public DateTime begin_date { get; set; }
        public string branch_no { get; set; }
        public string card_id { get; set; }
        public int continuity_delivery_days { get; set; }
        public int delivery_days { get; set; }
        public int delivery_once_quantity { get; set; }
        public DeliveryType delivery_type { get; set; }
        public DateTime end_date { get; set; }
        public int interval_days { get; set; }
        public string item_no { get; set; }
        public int item_quantity { get; set; }
        public int? left_quantity { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public PlanState plan_state { get; set; }
        public string sale_id { get; set; }
        public decimal total_price { get; set; }
        public decimal unit_price { get; set; }
        public int? used_quantity { get; set; }
    }
}
