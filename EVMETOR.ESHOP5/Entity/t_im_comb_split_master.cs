using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_im_comb_split_master : BaseSheetMaster
    {
        public string approve_flag { get; set; }
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string confirmFlag { get; set; }
        public string confirm_man { get; set; }
        public string db_no { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public decimal? price { get; set; }
        public decimal? print_num { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? qty { get; set; }
        public decimal? sheet_amt { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public string trans_no { get; set; }
        public DateTime? valid_date { get; set; }
        public DateTime? work_date { get; set; }
    }
}
