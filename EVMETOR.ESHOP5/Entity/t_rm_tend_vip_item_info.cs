using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_tend_vip_item_info : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string card_type { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
    }
}
