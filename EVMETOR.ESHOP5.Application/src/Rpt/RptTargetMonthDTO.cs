/*
 * Holds one row of the monthly target report. percent is derived from the sold and target amounts
 * and is not read from the query.
 */
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTargetMonthDTO : BaseReportDTO
    {
        /// <summary>
        /// 日期
        /// </summary>
        public string year_month { get; set; }

        /// <summary>
        /// 门店代码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 月销售目标
        /// </summary>
        public decimal? month_aim { get; set; }

        /// <summary>
        /// 已完成额
        /// </summary>
        public decimal? month_sell2 { get; set; }

        /// <summary>
        /// 完成比
        /// </summary>
        public decimal? percent
        {
            get {
                // A zero target gives 0 instead of dividing by zero. Otherwise a missing amount
                // gives null. For example, 1500 sold against a 2000 target gives 0.75, which is a
                // fraction and not a percentage.
                if (this.month_aim == 0 && this.month_aim != null)
                    return 0;
                if (month_sell2 == null || month_aim == null)
                    return null;
                return month_sell2 / month_aim;
                
            }
        }        
    }
}
