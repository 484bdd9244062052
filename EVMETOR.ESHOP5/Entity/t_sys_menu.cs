using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_sys_menu")]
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
