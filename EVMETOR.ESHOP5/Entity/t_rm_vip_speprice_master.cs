using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_speprice_master : BaseEntity
    {
        [Key]
        public string sheet_no { get; set; }
        public int? approve_flag { get; set; }
        public DateTime begin_date { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public decimal? day_limit_qty { get; set; }
        public DateTime end_date { get; set; }
        public string mode_type { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string sheet_memo { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
        public decimal? total_limit_qty { get; set; }
        public decimal? vip_limit_qty { get; set; }
        public string vip_type { get; set; }
    }
}
