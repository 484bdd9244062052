using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_color_code")]
    public partial class t_bd_color_code : BaseEntity
    {
        [Key]
        public string color_id { get; set; }
        public string color_name { get; set; }
        public string memo { get; set; }
    }
}
