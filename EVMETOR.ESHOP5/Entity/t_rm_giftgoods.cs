using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_giftgoods : BaseEntity
    {
        [Key]
        public string item_no { get; set; }
    }
}
