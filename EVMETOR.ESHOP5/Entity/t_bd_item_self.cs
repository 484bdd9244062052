using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_item_self")]
    public partial class t_bd_item_self : BaseEntity
    {
        public string branch_no { get; set; }
        public string item_no { get; set; }
        public string status { get; set; }
    }
}
