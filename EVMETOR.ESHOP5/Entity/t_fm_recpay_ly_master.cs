using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_fm_recpay_ly_master : BaseSheetMaster
    {
        public string approve_flag { get; set; }
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string com_flag { get; set; }
        public string confirm_man { get; set; }
        public DateTime? create_date { get; set; }
        public string create_operid { get; set; }
        public DateTime? end_date { get; set; }
        public decimal? get_amt { get; set; }
        public decimal? get_amt_sub1 { get; set; }
        public decimal? get_amt_sub2 { get; set; }
        public decimal? get_amt_sub3 { get; set; }
        public decimal? notax_amt { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public string other2 { get; set; }
        public decimal? print_num { get; set; }
        public decimal? sheet_amt { get; set; }
        public DateTime? start_date { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? sum_amount { get; set; }
        public string sup_no { get; set; }
        public decimal? tax_amt { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public string trans_no { get; set; }
        public decimal? withtax_amt { get; set; }
        public DateTime? work_date { get; set; }
        public string audit_status { get; set; }
    }
}
