using System;

namespace EVMETOR.ESHOP5.Application.Phone.Vip
{
    /// <summary>
    /// Coupon view. status_name, type_name and is_valid are filled in by the service, not read from
    /// the database.
    /// </summary>
    public class MCouponDTO
    {
        /// <summary>
        /// 券ID
        /// </summary>
        public string giftcert_no { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? gift_money { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 状态名
        /// </summary>
        public string status_name { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? end_date { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string cert_type { get; set; }
        /// <summary>
        /// 类型名称
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// VIP卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// VIP名字
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 是否有效
        /// </summary>
        public bool is_valid { get; set; }
    }
}
