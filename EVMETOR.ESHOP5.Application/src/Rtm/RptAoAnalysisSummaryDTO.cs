/*
 * One row of the AO fee summary: branch number and name, fee code and name, and the signed AO
 * amount total, with property names the same as the query's column aliases.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 代销分录分析报表数据传输对象
    /// </summary>
    public class RptAoAnalysisSummaryDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 门店代码
        /// </summary>
        public String branch_no
        {
            get; set;
        }

        /// <summary>
        /// 门店名称
        /// </summary>
        public String branch_name
        {
            get; set;
        }

        /// <summary>
        /// 费用代码
        /// </summary>
        public String fee_code
        {
            get; set;
        }

        /// <summary>
        /// 费用名称
        /// </summary>
        public String fee_name
        {
            get; set;
        }
       
        /// <summary>
        /// Signed sum of AO fee amounts for the branch and fee code, zero when none of the group's
        /// rows comes from an AO sheet.
        /// </summary>
        public Nullable<Decimal> sheet_amount_out
        {
            get; set;
        }
    }
}
