using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_color_group : BaseEntity
    {
        [Key]
        public string color_group_id { get; set; }
        public string color_group_name { get; set; }
        public int? sort_no { get; set; }
    }
}
