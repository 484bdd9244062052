using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_pf_sheet_master : BaseBusinessMaster
    {
        public string audit_status { get; set; }
        public string branch_list { get; set; }
        public string confirm_man { get; set; }
        public DateTime? end_date { get; set; }
        public string order_status { get; set; }
        public decimal? print_num { get; set; }
        public decimal? sheet_amt { get; set; }
        public DateTime? start_date { get; set; }
        public string supcust_no { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
