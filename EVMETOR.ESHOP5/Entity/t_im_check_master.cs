using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_im_check_master : BaseSheetMaster
    {
        public string approve_flag { get; set; }
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string check_cls { get; set; }
        public string check_no { get; set; }
        public string confirm_man { get; set; }
        public string oper_range { get; set; }
        public decimal? print_num { get; set; }
        public decimal? sheet_amt { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public string trans_no { get; set; }
        public string voucher_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
