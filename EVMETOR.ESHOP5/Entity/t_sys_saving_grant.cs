using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_sys_saving_grant : BaseEntity
    {
        [Key]
        public string grant_type { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        public decimal? grant_amt { get; set; }
        public string branch_no { get; set; }
    }
}
