using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_item_brand : BaseEntity
    {
        [Key]
        public string item_brand { get; set; }
        public string brand_parent { get; set; }
        public string item_brandname { get; set; }
    }
}
