using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_wx_lottery_draw_info_temp : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string card_id { get; set; }
        [Key, Column(Order = 1)]
        public string flow_no { get; set; }
        public decimal? sale_amount { get; set; }
        public DateTime? oper_date { get; set; }
    }
}
