using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_wm_sheet_detail_extension : BaseEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string area_id { get; set; }
        public string area_name { get; set; }
        public DeliveryTime delivery_time { get; set; }
        public string delivery_time_name { get; set; }
        public bool? is_paid { get; set; }
        public int plan_id { get; set; }
        public string vip_address { get; set; }
        public string vip_card_id { get; set; }
        public string vip_name { get; set; }
    }
}
