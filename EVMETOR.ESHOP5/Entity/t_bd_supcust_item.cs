using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_supcust_item : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string supcust_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public string supcust_flag { get; set; }
        public decimal? bottom_price { get; set; }
        public decimal? last_price { get; set; }
        public decimal? top_price { get; set; }
    }
}
