using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Per-branch stored-value totals; sub_amt is top-ups minus spending.
    /// </summary>
    public class RptSaveAndPayDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 门店类型
        /// </summary>
        public string trade_type { get; set; }
        /// <summary>
        /// 储值
        /// </summary>
        public decimal? save_amt { get; set; }
        /// <summary>
        /// 消费
        /// </summary>
        public decimal? pay_amt { get; set; }
        /// <summary>
        /// 赠送
        /// </summary>
        public decimal? gif_amt { get; set; }
        /// <summary>
        /// 差异
        /// </summary>
        public decimal? sub_amt { get; set; }
    }
}
