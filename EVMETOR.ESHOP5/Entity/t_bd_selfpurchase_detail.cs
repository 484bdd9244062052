using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_selfpurchase_detail")]
    public partial class t_bd_selfpurchase_detail : BaseEntity
    {
        public string item_no { get; set; }
        public string sp_no { get; set; }
        public decimal? sup_rate { get; set; }
    }
}
