using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_wm_sheet_master : BaseBusinessMaster
    {
        public string car_id { get; set; }
        public string confirm_man { get; set; }
        public string db_no { get; set; }
        public decimal? discount { get; set; }
        public DateTime? modified_date { get; set; }
        public string modified_id { get; set; }
        public string order_man { get; set; }
        public string order_status { get; set; }
        public string other { get; set; }
        public string other1 { get; set; }
        public DateTime? pay_date { get; set; }
        public string pay_way { get; set; }
        public decimal? print_num { get; set; }
        public decimal? sheet_amt { get; set; }
        public string supcust_no { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public string trans_no { get; set; }
        public DateTime? valid_date { get; set; }
        public string voucher_no { get; set; }
        public DateTime? work_date { get; set; }
        public string audit_status { get; set; }
        public decimal? paid_amt { get; set; }
    }
}
