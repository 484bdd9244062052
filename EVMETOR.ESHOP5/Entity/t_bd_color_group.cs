using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_color_group")]
    public partial class t_bd_color_group : BaseEntity
    {
        [Key]
        public string color_group_id { get; set; }
        public string color_group_name { get; set; }
        public int? sort_no { get; set; }
    }
}
