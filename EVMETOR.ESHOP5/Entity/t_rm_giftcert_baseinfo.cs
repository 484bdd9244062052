using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_giftcert_baseinfo : BaseEntity
    {
        [Key]
        public string cert_code { get; set; }
        public DateTime? begin_date { get; set; }
        public string cert_type { get; set; }
        public DateTime? end_date { get; set; }
        public string limit_sendbranch { get; set; }
        public decimal? limitget_all { get; set; }
        public decimal? limitget_day { get; set; }
        public string memo { get; set; }
        public decimal? pre_nums { get; set; }
        public string send_status { get; set; }
        public string validity_type { get; set; }
        public decimal? cert_amt { get; set; }
    }
}
