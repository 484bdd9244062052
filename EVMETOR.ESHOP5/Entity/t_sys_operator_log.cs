using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_sys_operator_log")]
    public partial class t_sys_operator_log : BaseEntity
    {
        public string branch_no { get; set; }
        public string computer_name { get; set; }
        public string description { get; set; }
        public string memo { get; set; }
        public string modify_type { get; set; }
        public string modify_values { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string table_name { get; set; }
        public string trans_no { get; set; }
    }
}
