using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_tend_vip_conver_master : BaseSheetMaster
    {
        public string approve_flag { get; set; }
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string com_flag { get; set; }
        public string comments { get; set; }
        public string confirm_man { get; set; }
        public string pay_way { get; set; }
        public decimal? print_num { get; set; }
        public string sale_man_id { get; set; }
        public decimal? sheet_amt { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
