using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_stored : BaseEntity
    {
        [Key]
        public string sheet_no { get; set; }
        public string approve_flag { get; set; }
        public string branch_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string sale_man { get; set; }
    }
}
