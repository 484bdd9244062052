using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_info : BaseEntity
    {
        [Key]
        public string card_id { get; set; }
        public string card_type { get; set; }
        public decimal? consum_amt { get; set; }
        public int? consum_count { get; set; }
        public DateTime? modify_date { get; set; }
        public string modify_oper { get; set; }
        public string residual_amt { get; set; }
        public decimal? save_amt { get; set; }
        public decimal? use_num { get; set; }
        public string branch_no { get; set; }
        public string card_no { get; set; }
        public string card_status { get; set; }
        public string mobile { get; set; }
        public string openid { get; set; }
        public DateTime? vip_end_date { get; set; }
        public string vip_name { get; set; }
        public DateTime? vip_start_date { get; set; }
        public string vip_tel { get; set; }
        public string sale_id { get; set; }
        public int? acc_num { get; set; }
        public int? dec_num { get; set; }
        public DateTime? sav_end_date { get; set; }
        public decimal? vip_creditamt { get; set; }
        public DateTime? sav_start_date { get; set; }
        public string father_card { get; set; }
        public string social_id { get; set; }
        public string oper_id { get; set; }
        public string oper_date { get; set; }
    }
}
