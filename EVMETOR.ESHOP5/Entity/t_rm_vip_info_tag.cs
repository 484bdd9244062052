using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_info_tag : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string card_id { get; set; }
        [Key, Column(Order = 1)]
        public string tag_id { get; set; }
    }
}
