using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_tv_show_item : BaseEntity
    {
        [Key, Column(Order = 0)]
        public decimal group_id { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
    }
}
