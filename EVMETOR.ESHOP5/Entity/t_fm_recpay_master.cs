using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_fm_recpay_master : BaseSheetMaster
    {
        public string approve_flag { get; set; }
        public string branch_flag { get; set; }
        public string com_flag { get; set; }
        public string confirm_man { get; set; }
        public DateTime? create_date { get; set; }
        public string create_operid { get; set; }
        public string flag_post { get; set; }
        public string is_bysheet { get; set; }
        public string is_internal { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string pay_way { get; set; }
        public decimal? print_num { get; set; }
        public DateTime? settle_date { get; set; }
        public decimal? sheet_amt { get; set; }
        public string supcust_no { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
