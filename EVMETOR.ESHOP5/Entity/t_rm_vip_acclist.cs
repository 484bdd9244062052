using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_vip_acclist")]
    public partial class t_rm_vip_acclist : BaseEntity
    {
        public decimal? acc_num { get; set; }
        public string branch_no { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string card_type { get; set; }
        public int? db_flag { get; set; }
        public string memo { get; set; }
        public DateTime? ope_date { get; set; }
        public string oper_des { get; set; }
        public string oper_id { get; set; }
        public string oper_type { get; set; }
        public decimal? remain_acc { get; set; }
    }
}
