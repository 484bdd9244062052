using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One member row in the overall marketing-effect report. The counts are non-nullable ints, so
    /// the query must not return NULL for them.
    /// </summary>
    public class PreMarketEffectVipNoSaleManDTO : BaseReportDTO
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
        /// 会员编号
        /// </summary>
        public string cert_code { get; set; }

        /// <summary>
        /// 会员姓名
        /// </summary>
        public string cert_typename { get; set; }

        /// <summary>
        /// 赠送品数量
        /// </summary>
        public int gift_cnt { get; set; }

        /// <summary>
        /// 会员成交笔数
        /// </summary>
        public int sale_cnt { get; set; }

        /// <summary>
        /// 会员成交金额
        /// </summary>
        public decimal? sale_amount { get; set; }

        /// <summary>
        /// 返现金额
        /// </summary>
        public decimal? send_amt { get; set; }

        /// <summary>
        /// 礼品返利
        /// </summary>
        public decimal? gift_rate { get; set; }
    }
}
