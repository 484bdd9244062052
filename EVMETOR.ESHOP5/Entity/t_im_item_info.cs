using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_im_item_info")]
    public partial class t_im_item_info : BaseEntity
    {
        [Key]
        public string item_no { get; set; }
        public decimal? tax_rate { get; set; }
    }
}
