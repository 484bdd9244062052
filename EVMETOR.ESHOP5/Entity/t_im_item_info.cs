using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_im_item_info : BaseEntity
    {
        [Key]
        public string item_no { get; set; }
        public decimal? tax_rate { get; set; }
    }
}
