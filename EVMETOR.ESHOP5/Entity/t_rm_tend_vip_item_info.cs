using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_tend_vip_item_info")]
    public partial class t_rm_tend_vip_item_info : BaseEntity
    {
        public string card_type { get; set; }
        public string item_no { get; set; }
    }
}
