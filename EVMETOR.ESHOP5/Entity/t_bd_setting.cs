using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_setting : BaseEntity
    {
        [Key]
        public string setting_id { get; set; }
        public string text_value { get; set; }
    }
}
