using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class v_im_stock_munion : BaseEntity
    {
        [Key]
        public string stock_no { get; set; }
        public bool s_purprc { get; set; }
    }
}
