/*
 * Declares two plain data holders with no logic. The first describes one card line of a batch
 * recharge: the card and its holder, the amounts, branch, points, gift count and salesperson. The
 * second describes a member row with id, name, card number, phone, branch and current points.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class ValueCardBatchRechargeDTO 
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string card_type { get; set; }
        public string vip_name { get; set; }
        public decimal? recharge_amt { get; set; }
        public decimal? pay_amt { get; set; }
        public decimal? remain_amt { get; set; }
        public decimal? send_amt { get; set; }
        public decimal? send_acc { get; set; }
        public string memo { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }       
        public string acc_flag { get; set; }
        public decimal? now_acc_num { get; set; }
        /// <summary>
        /// A plain int, so it reads as 0 when not set, unlike the nullable amounts above.
        /// </summary>
        public int send_cnt { get; set; } //赠送的次数
        public string sale_id { get; set; }  //营业员
       
    }


    /// <summary>
    /// Carries no amount fields; only identity, branch and point data.
    /// </summary>
    public class ValueCardBatchRechargeVipDTO 
    {
        public string id { get; set; }
        public string name { get; set; }
        public string card_no { get; set; }
        public string tel { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string acc_flag { get; set; }
        public decimal? now_acc_num { get; set; }
    }
}
