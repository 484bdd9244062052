using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_fm_internal_flow : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string voucher_no { get; set; }
        [Key, Column(Order = 1)]
        public string supcust_no { get; set; }
        [Key, Column(Order = 2)]
        public string trans_no { get; set; }
        public decimal? already_amt { get; set; }
        public decimal? should_amt { get; set; }
        public DateTime? acc_date { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? tax_amt { get; set; }
    }
}
