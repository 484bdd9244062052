using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_deduct_plan_master : BaseEntity
    {
        [Key]
        public string plan_no { get; set; }
    }
}
