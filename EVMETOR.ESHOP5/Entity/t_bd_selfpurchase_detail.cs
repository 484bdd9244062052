using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_selfpurchase_detail : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string sp_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public decimal? sup_rate { get; set; }
    }
}
