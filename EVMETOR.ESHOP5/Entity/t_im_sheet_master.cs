using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_im_sheet_master : BaseBusinessMaster
    {
        public DateTime? area_appr_date { get; set; }
        public string area_appr_flag { get; set; }
        public string area_appr_man { get; set; }
        public string audit_status { get; set; }
        public string check_flag { get; set; }
        public string confirm_man { get; set; }
        public string d_branch_no { get; set; }
        public string db_no { get; set; }
        public string initialized { get; set; }
        public string md_flag { get; set; }
        public decimal? no_tax_amount { get; set; }
        public string order_man { get; set; }
        public string order_status { get; set; }
        public DateTime? other_appr_date { get; set; }
        public string other_appr_flag { get; set; }
        public string other_appr_man { get; set; }
        public DateTime? pay_date { get; set; }
        public decimal? print_num { get; set; }
        public string reason_no { get; set; }
        public string sale_way { get; set; }
        public decimal? sheet_amt { get; set; }
        public string sheet_type { get; set; }
        public string stock_area { get; set; }
        public string supcust_no { get; set; }
        public string supplier_code { get; set; }
        public decimal? tax_amount { get; set; }
        public decimal? tax_rate { get; set; }
        [Timestamp]
        public byte[] time_stamp { get; set; }
        public decimal? total_amount { get; set; }
        public string trans_no { get; set; }
        public string voucher_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
