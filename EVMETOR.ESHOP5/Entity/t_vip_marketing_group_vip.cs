using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_vip_marketing_group_vip : BaseEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal group_no { get; set; }
        public DateTime? task_date { get; set; }
        public int vip_count { get; set; }
    }
}
