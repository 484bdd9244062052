/*
 * One row of the per-cashier summary; property names match the query's column aliases, and
 * long_money and short_money are never both non-zero because each takes one sign of c_diff.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 收款员交款统计表
    /// </summary>
    public class RptJKRecordCDSumDTO: BaseReportDTO
    {
        public string branch_no { set; get; }
        public string branch_name { set; get; }
        public string casher_id { set; get; }
        public string casher_name { set; get; }
        public decimal? pay_amount { set; get; }
        public decimal? other_amt { set; get; }
        public decimal? amount { set; get; }
        public decimal? c_diff { set; get; }
        public decimal? long_money { set; get; }
        public decimal? short_money { set; get; }
    }
}
