using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_selfpurchase_master : BaseEntity
    {
        [Key]
        public string sp_no { get; set; }
        public string approve_flag { get; set; }
        public string branch_no { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_id { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string sp_memo { get; set; }
        public string supcust_no { get; set; }
    }
}
