using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_item_brand")]
    public partial class t_bd_item_brand : BaseEntity
    {
        [Key]
        public string item_brand { get; set; }
        public string brand_parent { get; set; }
        public string item_brandname { get; set; }
    }
}
