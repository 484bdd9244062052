using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_fm_sup_rebate_master : BaseSheetMaster
    {
        public string approve_flag { get; set; }
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string confirm_man { get; set; }
        public string create_branch { get; set; }
        public DateTime? create_date { get; set; }
        public string create_operid { get; set; }
        public int? inout_flag { get; set; }
        public decimal? notax_amt { get; set; }
        public DateTime? pay_date { get; set; }
        public decimal? sum_amount { get; set; }
        public string sup_acct_back { get; set; }
        public string sup_acct_no { get; set; }
        public string sup_addr { get; set; }
        public string sup_tax_no { get; set; }
        public string supcust_no { get; set; }
        public decimal? tax_amt { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
