using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_giftgoods")]
    public partial class t_rm_giftgoods : BaseEntity
    {
        [Key]
        public string item_no { get; set; }
    }
}
