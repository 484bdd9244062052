using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_sys_operator_log : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string table_name { get; set; }
        [Key, Column(Order = 1)]
        public string oper_id { get; set; }
        [Key, Column(Order = 2)]
        public DateTime oper_date { get; set; }
        public string branch_no { get; set; }
        public string computer_name { get; set; }
        public string description { get; set; }
        public string memo { get; set; }
        public string modify_type { get; set; }
        public string modify_values { get; set; }
        public string trans_no { get; set; }
    }
}
