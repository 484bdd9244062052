using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_vip_normal_marketingset : BaseEntity
    {
        [Key]
        public string card_type { get; set; }
        public decimal? Birth_acc_num { get; set; }
        public decimal? Birth_amt { get; set; }
        public string Birth_chk_acc { get; set; }
        public string Birth_chk_amt { get; set; }
        public string Birth_chk_giftcert { get; set; }
        public string Birth_gift_type { get; set; }
        public decimal? Birth_send_day { get; set; }
        public decimal? Birth_send_qty { get; set; }
        public decimal? New_acc_num { get; set; }
        public decimal? New_amt { get; set; }
        public string New_chk_acc { get; set; }
        public string New_chk_amt { get; set; }
        public string New_chk_giftcert { get; set; }
        public string New_gift_type { get; set; }
        public decimal? New_send_qty { get; set; }
        public DateTime? Oper_date { get; set; }
        public string Oper_id { get; set; }
        public decimal? Recom_acc_num { get; set; }
        public decimal? Recom_amt { get; set; }
        public string Recom_chk_acc { get; set; }
        public string Recom_chk_amt { get; set; }
        public string Recom_chk_giftcert { get; set; }
        public string Recom_gift_type { get; set; }
        public decimal? Recom_send_qty { get; set; }
    }
}
