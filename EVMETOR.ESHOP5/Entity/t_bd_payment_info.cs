using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_payment_info : BaseEntity
    {
        [Key]
        public string pay_way { get; set; }
        public string jf_flag { get; set; }
        public string pay_flag { get; set; }
        public string pay_memo { get; set; }
        public string pay_name { get; set; }
        public decimal? rate { get; set; }
        public string acc_flag { get; set; }
    }
}
