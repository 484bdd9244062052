using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_sys_saving_grant")]
    public partial class t_sys_saving_grant : BaseEntity
    {
        [Key]
        public string grant_type { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        public decimal? grant_amt { get; set; }
    }
}
