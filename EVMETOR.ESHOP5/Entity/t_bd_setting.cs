using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_setting")]
    public partial class t_bd_setting : BaseEntity
    {
        [Key]
        public string setting_id { get; set; }
        public string text_value { get; set; }
    }
}
