/*
 * Row shape for the RFM dimension report: the rfm_model text plus five count and percentage pairs,
 * filled by name from the temporary table's columns.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipRFMAnalysisLatitudeDTO:BaseReportDTO
    {
        /// <summary>
        /// May hold HTML character references, which only the export path turns back into &lt;, =
        /// and &gt;.
        /// </summary>
        public string rfm_model { get; set; }
        public decimal one_lnum { get; set; }
        public decimal one_lnum_percent { get; set; }
        public decimal two_lnum { get; set; }
        public decimal two_lnum_percent { get; set; }
        public decimal three_lnum { get; set; }
        public decimal three_lnum_percent { get; set; }
        public decimal four_lnum { get; set; }
        public decimal four_lnum_percent { get; set; }
        public decimal five_above_lnum { get; set; }
        public decimal five_above_lnum_percent { get; set; }
    }
}
