using System;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_saveset : BaseEntity
    {
        public string branch_no { get; set; }
        public decimal? start_amt { get; set; }
        public decimal? send_amt { get; set; }
        public decimal? send_acc { get; set; }
        public int? send_cnt { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
    }
}
