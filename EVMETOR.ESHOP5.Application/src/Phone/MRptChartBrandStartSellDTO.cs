/*
 * Holds one row of the per-brand chart: the brand code and name, sales and profit from the query,
 * and a profit rate computed on read.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptChartBrandStartSellDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 品牌号
        /// </summary>
        public string brand_no { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string brand_name { get; set; }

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
                // A rate of 0 is returned when sales are missing or zero, which avoids division by
                // zero, and also when profit is missing or zero. Example: profit 30 over sales 120
                // gives 0.25.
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

        public string no { get { return brand_no; } }

        public string name { get { return brand_name; } }

        public decimal sumamt { get; set; }//总营业额
    }
}
