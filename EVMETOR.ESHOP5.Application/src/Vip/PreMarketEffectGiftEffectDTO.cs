using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Row of the gift-effect report, one per plan, card and gift item. Amount, quantity and dates
    /// are nullable, so rows without them still bind.
    /// </summary>
    public class PreMarketEffectGiftEffectDTO : BaseReportDTO
    {
        /// <summary>
        /// 活动编号
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 活动名称
        /// </summary>
        public string plan_name { get; set; }

        /// <summary>
        /// 发放方式
        /// </summary>
        public string send_type { get; set; }

        /// <summary>
        /// VIP卡Id
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// VIP卡名称
        /// </summary>
        public string card_name { get; set; }

        /// <summary>
        /// 返现现金券面额
        /// </summary>
        public decimal? send_amt { get; set; }

        /// <summary>
        /// 赠送编号
        /// </summary>
        public string gift_no { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_num { get; set; }

        /// <summary>
        /// 发放起始日期
        /// </summary>
        public DateTime? send_begin_date { get; set; }

        /// <summary>
        /// 发放结束日期
        /// </summary>
        public DateTime? send_end_date { get; set; }
    }
}
