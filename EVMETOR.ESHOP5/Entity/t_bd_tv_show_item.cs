using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_tv_show_item")]
    public partial class t_bd_tv_show_item : BaseEntity
    {
        public decimal group_id { get; set; }
        public string item_no { get; set; }
    }
}
