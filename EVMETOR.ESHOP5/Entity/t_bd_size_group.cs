using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_size_group")]
    public partial class t_bd_size_group : BaseEntity
    {
        [Key]
        public string size_group_id { get; set; }
        public string size_group_name { get; set; }
        public int? sort_no { get; set; }
    }
}
