using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_fm_cash_master : BaseSheetMaster
    {
        public string account_no { get; set; }
        public string approve_flag { get; set; }
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string coin_no { get; set; }
        public string com_flag { get; set; }
        public string confirm_man { get; set; }
        public int? inout_flag { get; set; }
        public string order_man { get; set; }
        public DateTime? pay_date { get; set; }
        public string pay_way { get; set; }
        public decimal? print_num { get; set; }
        public decimal? sheet_amount { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
