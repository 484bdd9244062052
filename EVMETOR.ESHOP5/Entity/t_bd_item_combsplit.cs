using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_item_combsplit : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string comb_item_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
    }
}
