using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_savelist : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string flow_no { get; set; }
        [Key, Column(Order = 1)]
        public string card_id { get; set; }
        [Key, Column(Order = 2)]
        public string oper_type { get; set; }
        public string branch_no { get; set; }
        public string card_no { get; set; }
        public string card_type { get; set; }
        public string com_flag { get; set; }
        public decimal? consum_amt { get; set; }
        public int? db_flag { get; set; }
        public string memo { get; set; }
        public DateTime? ope_date { get; set; }
        public string oper_des { get; set; }
        public string oper_id { get; set; }
        public int? pay_num { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? remain_amt { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? send_amt { get; set; }
    }
}
