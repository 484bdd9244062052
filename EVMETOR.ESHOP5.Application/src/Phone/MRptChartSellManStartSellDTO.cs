/*
 * Holds one sales-person row of a chart: the id and name, sales and profit, and a profit rate
 * computed when read.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptChartSellManStartSellDTO : BasePhoneReportDTO
    {
        
        /// <summary>
        /// 销售人员编码
        /// </summary>
        public string sale_id { get; set; }

        /// <summary>
        /// 销售人员名称
        /// </summary>
        public string sale_name { get; set; }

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
                // Missing or zero sales give 0 rather than a division by zero, and missing or zero
                // profit also gives 0. A negative profit passes through; for example, −20 over 100
                // gives −0.2.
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

        public string no { get{ return sale_id; } }

        public string name { get{ return sale_name; } }

        /// <summary>
        /// sumamt is non-nullable, so it reads 0 until set.
        /// </summary>
        public decimal sumamt { get; set; }//总营业额
    }
}
