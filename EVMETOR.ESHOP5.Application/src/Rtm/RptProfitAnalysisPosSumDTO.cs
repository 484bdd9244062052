using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One receipt row of the store profit report; property names must match the SQL column aliases
    /// so rows bind.
    /// </summary>
    public class RptProfitAnalysisPosSumDTO:BaseReportDTO
    {
        /// <summary>
        /// Store number, used as the group and default sort field.
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 小票号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 营业员
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 成本额
        /// </summary>
        public decimal? cost_amt { get; set; }

        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? profit_Amt { get; set; }

        /// <summary>
        /// 超市小票汇总备注查询
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 礼券付款金额
        /// </summary>
        public decimal? lq_amt { get; set; }
        /// <summary>
        /// 扣除礼券积分后销售额
        /// </summary>
        public decimal? nolq_sale_amt { get; set; }
        /// <summary>
        /// 扣除礼券积分后毛利额
        /// </summary>
        public decimal? nolq_profit_Amt { get; set; }

        /// <summary>
        /// 积分金额
        /// </summary>
        public decimal? vip_amt { get; set; }

    }
}
