using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_plusmaster : BaseBusinessMaster
    {
        public DateTime? end_date { get; set; }
        public string plan_name { get; set; }
        public decimal? print_num { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_flag { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
        public string confirm_man { get; set; }
    }
}
