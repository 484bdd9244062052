using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_color_code : BaseEntity
    {
        [Key]
        public string color_id { get; set; }
        public string color_name { get; set; }
        public string memo { get; set; }
    }
}
