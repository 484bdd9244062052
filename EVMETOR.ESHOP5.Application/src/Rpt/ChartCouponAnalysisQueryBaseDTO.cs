/*
 * Carries one row of a per-month coupon query result: a month number and two integer counts,
 * sendNum and recvNum.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    ///类名：ChartCouponAnalysisQueryBaseDTO
    /// 描述：优惠券分析查询结果，按月份
    /// </summary>
    public class ChartCouponAnalysisQueryBaseDTO
    {
        public int month { get; set; }

        public int sendNum { get; set; }

        public int recvNum { get; set; }
    }
}
