using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("v_im_stock_munion")]
    public partial class v_im_stock_munion : BaseEntity
    {
        [Key]
        public string stock_no { get; set; }
        public bool s_purprc { get; set; }
    }
}
