using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_sys_menu : BaseEntity
    {
        [Key]
        public string menu_id { get; set; }
        public string menu_code { get; set; }
        public string menu_name { get; set; }
        public string menu_type { get; set; }
        public string open_parameter { get; set; }
        public string open_type { get; set; }
    }
}
