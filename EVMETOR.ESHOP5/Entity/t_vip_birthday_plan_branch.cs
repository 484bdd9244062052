using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_vip_birthday_plan_branch")]
    public partial class t_vip_birthday_plan_branch : BaseEntity
    {
        public string branch_no { get; set; }
        public string plan_no { get; set; }
    }
}
