using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_fm_recpay_flow : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string voucher_no { get; set; }
        [Key, Column(Order = 1)]
        public string supcust_no { get; set; }
        [Key, Column(Order = 2)]
        public string trans_no { get; set; }
        public string acc_type { get; set; }
        public decimal? already_amt { get; set; }
        public decimal? already_amt2 { get; set; }
        public string branch_no { get; set; }
        public string check_flag { get; set; }
        public string coin_no { get; set; }
        public string com_flag { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public int? pay_type { get; set; }
        public string pay_way { get; set; }
        public string sale_way { get; set; }
        public string settle_flag { get; set; }
        public decimal? sheet_amt { get; set; }
        public decimal? should_amt { get; set; }
        public decimal? tax_amt { get; set; }
    }
}
