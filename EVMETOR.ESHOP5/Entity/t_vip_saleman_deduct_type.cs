using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_vip_saleman_deduct_type")]
    public partial class t_vip_saleman_deduct_type : BaseEntity
    {
        [Key]
        public string deduct_no { get; set; }
        public string deduct_name { get; set; }
    }
}
