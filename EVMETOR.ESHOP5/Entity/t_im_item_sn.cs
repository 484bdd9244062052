using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_im_item_sn")]
    public partial class t_im_item_sn : BaseEntity
    {
        public string item_no { get; set; }
        public string item_sn { get; set; }
    }
}
