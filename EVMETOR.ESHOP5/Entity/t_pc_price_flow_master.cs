using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_pc_price_flow_master : BaseBusinessMaster
    {
        public string branch_list { get; set; }
        public string confirm_man { get; set; }
        public string import_flag { get; set; }
        public string price_list { get; set; }
        public decimal? print_num { get; set; }
        public decimal? sheet_amt { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public string trans_no { get; set; }
        public DateTime? valid_date { get; set; }
        public string valid_flag { get; set; }
        public DateTime? work_date { get; set; }
    }
}
