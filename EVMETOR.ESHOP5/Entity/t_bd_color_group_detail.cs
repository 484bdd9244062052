using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_color_group_detail : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string color_group_id { get; set; }
        [Key, Column(Order = 1)]
        public string color_id { get; set; }
    }
}
