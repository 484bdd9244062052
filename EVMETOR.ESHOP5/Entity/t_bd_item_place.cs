using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_item_place")]
    public partial class t_bd_item_place : BaseEntity
    {
        [Key]
        public string place_no { get; set; }
        public string place_name { get; set; }
    }
}
