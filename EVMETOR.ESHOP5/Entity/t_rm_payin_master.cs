using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_payin_master : BaseSheetMaster
    {
        public string approve_flag { get; set; }
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public int? ccard { get; set; }
        public int? cheque { get; set; }
        public string com_flag { get; set; }
        public string confirm_man { get; set; }
        public string create_branch { get; set; }
        public DateTime? create_date { get; set; }
        public string create_operid { get; set; }
        public int? fcard { get; set; }
        public int? gcert { get; set; }
        public int? num1 { get; set; }
        public int? num2 { get; set; }
        public int? oncd { get; set; }
        public int? opay { get; set; }
        public DateTime? payin_date { get; set; }
        public decimal? print_num { get; set; }
        public DateTime? selldate { get; set; }
        public decimal? sheet_amt { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
