/*
 * Holds one member card's details as plain settable properties with no logic of its own, on top of
 * what BaseEntityDTO provides.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class BatchChangeVipInfoDTO : BaseEntityDTO
    {
        public string card_type { get; set; }//卡类型
        public string type_name { get; set; }//卡类型
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }    //会员姓名
        public string mobile { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string branch_no { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as 0 rather than null.
        /// </summary>
        public decimal now_acc_num { get; set; }//目前的卡积分--是扣除了消费点数
        public decimal? vip_creditamt { get; set; }//会员卡信用额度
        /// <summary>
        /// The balance and the total consumption are kept as strings, not decimals, so any
        /// arithmetic on them needs parsing first.
        /// </summary>
        public string residual_amt { get; set; }//账户余额 
        public string consum_amt { get; set; }//累计消费
        public string card_status { get; set; }  //会员卡状态

        /// <summary>
        /// Both end dates are nullable, so a card without one keeps null instead of
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? vip_end_date { get; set; }  //会员卡终止日期

        public DateTime? sav_end_date { get; set; }  //储值卡失效日期

    }
}
