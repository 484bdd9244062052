using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_deduct_plan_master")]
    public partial class t_deduct_plan_master : BaseEntity
    {
        [Key]
        public string plan_no { get; set; }
    }
}
