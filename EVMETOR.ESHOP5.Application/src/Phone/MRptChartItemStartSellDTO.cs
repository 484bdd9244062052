/*
 * Carries one row of the per-item chart, with profit_rate derived from sale_amt and profit_amt
 * instead of read from the query.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptChartItemStartSellDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 利润金额
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// 利润率
        /// </summary>
        public decimal? profit_rate
        {
            get
            {
                // Both guards return 0, so missing or zero sales never reach the division.
                // Example: profit 18 and sales 72 give 0.25.
                if (!sale_amt.HasValue || sale_amt == 0)
                {
                    return 0;
                }
                if (!profit_amt.HasValue || profit_amt == 0)
                {
                    return 0;
                }

                return (profit_amt.Value) / (sale_amt.Value);

            }
        }

        /// <summary>
        /// no and name repeat item_no and item_name under the generic names the other chart DTOs
        /// also use.
        /// </summary>
        public string no { get{ return item_no; } }

        public string name { get{ return item_name; } }

        public decimal sumamt { get; set; }//总营业额
    }
}
